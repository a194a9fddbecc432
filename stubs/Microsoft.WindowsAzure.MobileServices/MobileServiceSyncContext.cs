// Stand-in for the Microsoft.Azure.Mobile.Client package (not served here): the sync context, which pushes the
// offline store's pending operations to the server in order.
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.MobileServices.SQLiteStore;
using Microsoft.WindowsAzure.MobileServices.Sync;
using Newtonsoft.Json.Linq;

namespace Microsoft.WindowsAzure.MobileServices.Sync
{
    /// <summary>
    /// Keeps the store given to InitializeAsync and pushes its queued operations in sequence order,
    /// one request each, under a one-slot semaphore that pulls also take. Each operation leaves the
    /// queue once sent, or on a 404 for an update or delete.
    /// </summary>
    public interface IMobileServiceSyncContext
    {
        bool IsInitialized { get; }
    }

    // The offline store the sync context keeps its rows in.
    public interface IMobileServiceLocalStore
    {
    }
}

namespace Microsoft.WindowsAzure.MobileServices
{
    public static class MobileServiceSyncContextExtensions
    {
        public static Task InitializeAsync(this IMobileServiceSyncContext context, IMobileServiceLocalStore store)
        {
            ((MobileServiceSyncContext)context).Store = (MobileServiceSQLiteStore)store;
            return Task.CompletedTask;
        }

        public static Task PushAsync(this IMobileServiceSyncContext context) => ((MobileServiceSyncContext)context).PushAsync();
    }

    internal class MobileServiceSyncContext : IMobileServiceSyncContext
    {
        readonly MobileServiceClient client;
        internal readonly SemaphoreSlim Busy = new SemaphoreSlim(1, 1);

        internal MobileServiceSyncContext(MobileServiceClient client)
        {
            this.client = client;
        }

        internal MobileServiceSQLiteStore Store { get; set; }

        public bool IsInitialized => Store != null;

        public async Task PushAsync()
        {
            await Busy.WaitAsync();
            try
            {
                StoreOperation[] operations;
                using (var db = Store.Open())
                {
                    operations = db.Table<StoreOperation>().OrderBy(o => o.Seq).ToArray();
                }
                // Any other failed request ends the push at once and propagates unchanged, leaving
                // that operation and the later ones queued, while the package reports push
                // failures as MobileServicePushFailedException.
                foreach (var op in operations)
                {
                    var path = "tables/" + op.TableName;
                    var itemPath = path + "/" + Uri.EscapeDataString(op.ItemId);
                    try
                    {
                        if (op.Kind == "delete")
                        {
                            await client.SendAsync(HttpMethod.Delete, itemPath, null);
                        }
                        else
                        {
                            StoreItem item;
                            using (var db = Store.Open())
                            {
                                item = db.Find<StoreItem>(op.TableName + "/" + op.ItemId);
                            }
                            var result = op.Kind == "insert"
                                ? await client.SendAsync(HttpMethod.Post, path, JObject.Parse(item.Json))
                                : await client.SendAsync(new HttpMethod("PATCH"), itemPath, JObject.Parse(item.Json));
                            item.Json = result.ToString();
                            using (var db = Store.Open())
                            {
                                db.InsertOrReplace(item);
                            }
                        }
                    }
                    catch (MobileServiceInvalidOperationException ex) when (ex.Response.StatusCode == HttpStatusCode.NotFound && op.Kind != "insert")
                    {
                        // The row is gone from the server: nothing left to change.
                    }
                    using (var db = Store.Open())
                    {
                        db.Delete<StoreOperation>(op.Seq);
                    }
                }
            }
            finally
            {
                Busy.Release();
            }
        }
    }
}
