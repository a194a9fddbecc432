/*
 * Declares the cloud access the app works through: tables, login from the secure store or with
 * credentials, logout, and sync or purge of the local offline cache.
 */
namespace LorraZo.Abstractions
{
    using System.Threading.Tasks;
    using LorraZo.Models;
    using Microsoft.WindowsAzure.MobileServices;

    public interface ICloudService
    {
        Task<ICloudTable<T>> GetTableAsync<T>();

        ICloudTable<T> GetTable<T>();

        Task<MobileServiceUser> LoginAsync();

        Task<MobileServiceUser> LoginAsync(UserAccount account);

        Task StoreTokenInSecureStore();

        Task LogoutAsync();

        Task SyncOfflineCacheAsync(string table = "");

        Task PurgeOfflineCacheAsync();
    }
}
