// Stand-in for the Microsoft.Azure.Mobile.Client package (not served here): an online table, /tables/{name} on the
// server, named after the model type.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Microsoft.WindowsAzure.MobileServices
{
    /// <summary>
    /// Sends each online table call straight to tables/{type name} through the client's SendAsync
    /// and decodes the reply with Json.NET. UpdateAsync copies the server's reply back onto the
    /// item.
    /// </summary>
    public interface IMobileServiceTable<T>
    {
        Task<IEnumerable<U>> ReadAsync<U>(string query);

        Task<T> LookupAsync(object id);

        Task UpdateAsync(T instance);

        Task DeleteAsync(T instance);
    }

    internal class MobileServiceTable<T> : IMobileServiceTable<T>
    {
        readonly MobileServiceClient client;
        readonly string path = "tables/" + typeof(T).Name;

        internal MobileServiceTable(MobileServiceClient client)
        {
            this.client = client;
        }

        public async Task<IEnumerable<U>> ReadAsync<U>(string query) =>
            (await client.SendAsync(HttpMethod.Get, path + MobileServiceClient.QueryString(query), null)).ToObject<List<U>>();

        // An unknown id is the server's 404, as MobileServiceInvalidOperationException.
        public async Task<T> LookupAsync(object id) =>
            (await client.SendAsync(HttpMethod.Get, path + "/" + Uri.EscapeDataString(id?.ToString() ?? ""), null)).ToObject<T>();

        public async Task UpdateAsync(T item)
        {
            var json = JObject.FromObject(item);
            var result = await client.SendAsync(new HttpMethod("PATCH"), path + "/" + Uri.EscapeDataString(MobileServiceClient.IdOf(json) ?? ""), json);
            JsonConvert.PopulateObject(result.ToString(), item);
        }

        public Task DeleteAsync(T item) =>
            client.SendAsync(HttpMethod.Delete, path + "/" + Uri.EscapeDataString(MobileServiceClient.IdOf(JObject.FromObject(item)) ?? ""), null);
    }
}
