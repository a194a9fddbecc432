// Stand-in for the Microsoft.Azure.Mobile.Client package (not served here): a table of the offline store, named
// after the model type. Changes are kept as pending operations until the sync context pushes them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.MobileServices.SQLiteStore;
using Microsoft.WindowsAzure.MobileServices.Sync;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SQLite;

namespace Microsoft.WindowsAzure.MobileServices.Sync
{
    /// <summary>
    /// Keeps each model type's rows as JSON in the offline store under keys of the form {type
    /// name}/{id}. Each local change becomes at most one pending operation per row, which the sync
    /// context later pushes. A pull first pushes the table's pending operations. Then, under the
    /// push semaphore, it replaces the local rows with the server's result, leaving rows that have
    /// pending operations untouched.
    /// </summary>
    public interface IMobileServiceSyncTable
    {
    }

    public interface IMobileServiceSyncTable<T> : IMobileServiceSyncTable
    {
        Task<IEnumerable<T>> ReadAsync();

        Task<T> LookupAsync(string id);

        Task InsertAsync(T instance);

        Task UpdateAsync(T instance);

        Task DeleteAsync(T instance);
    }
}

namespace Microsoft.WindowsAzure.MobileServices
{
    public static class MobileServiceSyncTableExtensions
    {
        // Each pull is a full one: the query id (incremental sync) is not kept.
        public static Task PullAsync(this IMobileServiceSyncTable table, string queryId, string query) =>
            ((MobileServiceSyncTable)table).PullAsync(query);

        public static Task PurgeAsync(this IMobileServiceSyncTable table, bool force) =>
            ((MobileServiceSyncTable)table).PurgeAsync(force);
    }

    internal abstract class MobileServiceSyncTable : IMobileServiceSyncTable
    {
        internal abstract Task PullAsync(string query);

        internal abstract Task PurgeAsync(bool force);
    }

    internal class MobileServiceSyncTable<T> : MobileServiceSyncTable, IMobileServiceSyncTable<T>
    {
        readonly MobileServiceClient client;
        readonly string name = typeof(T).Name;

        internal MobileServiceSyncTable(MobileServiceClient client)
        {
            this.client = client;
        }

        SQLiteConnection Open()
        {
            if (!client.SyncContext.IsInitialized)
            {
                throw new InvalidOperationException("SyncContext is not yet initialized.");
            }
            return client.Context.Store.Open(name);
        }

        public Task<IEnumerable<T>> ReadAsync()
        {
            var table = name;
            using (var db = Open())
            {
                return Task.FromResult(db.Table<StoreItem>().Where(r => r.TableName == table).ToList()
                    .Select(r => JsonConvert.DeserializeObject<T>(r.Json)));
            }
        }

        // An unknown id gives the default (null).
        public Task<T> LookupAsync(string id)
        {
            using (var db = Open())
            {
                var row = db.Find<StoreItem>(name + "/" + id);
                return Task.FromResult(row == null ? default(T) : JsonConvert.DeserializeObject<T>(row.Json));
            }
        }

        // An item without an id gets a new one.
        public Task InsertAsync(T item)
        {
            var json = JObject.FromObject(item);
            if (string.IsNullOrEmpty(MobileServiceClient.IdOf(json)))
            {
                json[json.Properties().FirstOrDefault(p => string.Equals(p.Name, "Id", StringComparison.OrdinalIgnoreCase))?.Name ?? "Id"] = Guid.NewGuid().ToString();
                JsonConvert.PopulateObject(json.ToString(), item);
            }
            return Save(json, "insert");
        }

        public Task UpdateAsync(T item) => Save(JObject.FromObject(item), "update");

        public Task DeleteAsync(T item)
        {
            var id = MobileServiceClient.IdOf(JObject.FromObject(item));
            using (var db = Open())
            {
                db.RunInTransaction(() =>
                {
                    db.Delete<StoreItem>(name + "/" + id);
                    Enqueue(db, id, "delete");
                });
            }
            return Task.CompletedTask;
        }

        // Pending changes are pushed first; then the local table holds what the server returns for the query,
        // except rows changed locally in the meantime.
        internal override async Task PullAsync(string query)
        {
            var table = name;
            bool hasPending;
            using (var db = Open())
            {
                hasPending = db.Table<StoreOperation>().Where(o => o.TableName == table).Count() > 0;
            }
            if (hasPending)
            {
                await client.Context.PushAsync();
            }
            await client.Context.Busy.WaitAsync();
            try
            {
                // The server's rows come from this one request and are not read page by page, as
                // the package's pull reads them.
                var rows = (JArray)await client.SendAsync(HttpMethod.Get, "tables/" + name + MobileServiceClient.QueryString(query), null);
                using (var db = Open())
                {
                    db.RunInTransaction(() =>
                    {
                        var pending = db.Table<StoreOperation>().Where(o => o.TableName == table).ToList().Select(o => o.ItemId).ToList();
                        var pulled = rows.OfType<JObject>().ToDictionary(r => MobileServiceClient.IdOf(r));
                        foreach (var old in db.Table<StoreItem>().Where(r => r.TableName == table).ToList())
                        {
                            if (!pulled.ContainsKey(old.Id) && !pending.Contains(old.Id))
                            {
                                db.Delete(old);
                            }
                        }
                        foreach (var row in pulled.Where(r => !pending.Contains(r.Key)))
                        {
                            db.InsertOrReplace(new StoreItem { Key = table + "/" + row.Key, TableName = table, Id = row.Key, Json = row.Value.ToString() });
                        }
                    });
                }
            }
            finally
            {
                client.Context.Busy.Release();
            }
        }

        // Drops the table's rows from the offline store; it refuses a table with pending changes unless forced,
        // which discards them.
        internal override Task PurgeAsync(bool force)
        {
            var table = name;
            using (var db = Open())
            {
                if (!force && db.Table<StoreOperation>().Where(o => o.TableName == table).Count() > 0)
                {
                    throw new InvalidOperationException("The table cannot be purged because it has pending operations.");
                }
                db.Execute("DELETE FROM items WHERE TableName = ?", table);
                db.Execute("DELETE FROM operations WHERE TableName = ?", table);
            }
            return Task.CompletedTask;
        }

        Task Save(JObject json, string kind)
        {
            var id = MobileServiceClient.IdOf(json);
            using (var db = Open())
            {
                db.RunInTransaction(() =>
                {
                    db.InsertOrReplace(new StoreItem { Key = name + "/" + id, TableName = name, Id = id, Json = json.ToString() });
                    Enqueue(db, id, kind);
                });
            }
            return Task.CompletedTask;
        }

        // One pending operation per row: an insert or update already pushes the row as it is stored at push time;
        // a delete cancels a pending insert and replaces a pending update.
        void Enqueue(SQLiteConnection db, string id, string kind)
        {
            var table = name;
            var pending = db.Table<StoreOperation>().Where(o => o.TableName == table && o.ItemId == id).FirstOrDefault();
            if (pending == null)
            {
                db.Insert(new StoreOperation { TableName = name, ItemId = id, Kind = kind });
            }
            else if (kind == "delete" && pending.Kind == "insert")
            {
                db.Delete(pending);
            }
            else if (kind == "delete")
            {
                pending.Kind = "delete";
                db.Update(pending);
            }
        }
    }
}
