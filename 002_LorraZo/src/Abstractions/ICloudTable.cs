/*
 * Declares a typed table whose plain methods act on the local offline cache, while the Online ones
 * go straight to the server.
 */
namespace LorraZo.Abstractions
{
    using System.Collections.Generic;
    using System.Threading.Tasks;

    public interface ICloudTable<T>
    {
        Task<ICollection<T>> ReadAllItemsAsync();

        Task<T> ReadItemAsync(string id);

        Task<T> ReadItemOnlineAsync(string id);

        Task<ICollection<T>> ReadFilteredItemsOnlineAsync(string query);

        Task CreateItemAsync(T item);

        Task<T> UpsertItemAsync(T item);

        Task UpdateItemAsync(T item);

        Task DeleteItemAsync(T item);

        Task UpdateItemOnlineAsync(T item);

        Task DeleteItemOnlineAsync(T item);
    }
}
