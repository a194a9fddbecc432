/*
 * Implements ICloudService on an Azure Mobile Apps client with an offline SQLite cache. The first
 * GetTableAsync, sync or purge sets the cache up, and a type must be defined there before its sync
 * table is used. Login stores nothing by itself: StoreTokenInSecureStore must follow a successful
 * login so that the parameterless LoginAsync can restore the session later, and LogoutAsync
 * removes both keys. Sync filters come from the UserId, BusinessId and Role preferences.
 */
namespace LorraZo.Services
{
	using System;
	using System.Threading.Tasks;
	using LorraZo.Abstractions;
	using LorraZo.Models;
	using Microsoft.WindowsAzure.MobileServices;
	using Microsoft.WindowsAzure.MobileServices.SQLiteStore;
	using Newtonsoft.Json.Linq;
	using Xamarin.Essentials;

	public class AzureCloudService : ICloudService
	{
		readonly MobileServiceClient client;

		public AzureCloudService()
		{
			client = new MobileServiceClient(App.ApplicationURLTenant);
		}

		async Task InitializeAsync()
		{
			// Runs once per client; each type synced or purged below must also be defined here.
			if (!client.SyncContext.IsInitialized)
			{
				var store = new MobileServiceSQLiteStore(App.dbPathsync);
				store.DefineTable<Business>();
				store.DefineTable<Service>();
				store.DefineTable<Customer>();
				store.DefineTable<Calendar>();
				store.DefineTable<Appointment>();
				store.DefineTable<User>();
				store.DefineTable<BusinessSetting>();
				await client.SyncContext.InitializeAsync(store);
			}
		}

		public async Task<ICloudTable<T>> GetTableAsync<T>()
		{
			await InitializeAsync();
			return GetTable<T>();
		}

		/// <summary>
		/// Does not initialize the cache, so use GetTableAsync unless initialization has already
		/// run.
		/// </summary>
		public ICloudTable<T> GetTable<T>()
		{
			return new AzureCloudTable<T>(client);
		}

		/// <summary>
		/// Restores the session kept by StoreTokenInSecureStore; null when there is none.
		/// </summary>
		public async Task<MobileServiceUser> LoginAsync()
		{
			var userId = await SecureStorage.GetAsync("UserId");
			var token = await SecureStorage.GetAsync("AuthToken");
			if (string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(token))
			{
				return null;
			}
			client.CurrentUser = new MobileServiceUser(userId) { MobileServiceAuthenticationToken = token };
			return client.CurrentUser;
		}

		public Task<MobileServiceUser> LoginAsync(UserAccount account)
		{
			// Posts the username and password to the server's custom login; the returned user
			// becomes the client's CurrentUser.
			return client.LoginAsync("custom", JObject.FromObject(new { username = account.Username, password = account.Password }));
		}

		public async Task StoreTokenInSecureStore()
		{
			// Needs a successful login first, or CurrentUser is null.
			await SecureStorage.SetAsync("UserId", client.CurrentUser.UserId);
			await SecureStorage.SetAsync("AuthToken", client.CurrentUser.MobileServiceAuthenticationToken);
		}

		public async Task LogoutAsync()
		{
			await client.LogoutAsync();
			SecureStorage.Remove("UserId");
			SecureStorage.Remove("AuthToken");
		}

		/// <summary>
		/// Pushes the pending changes, then pulls every table ("") or the named one. The local tables hold what the
		/// user works with: all businesses and appointments, the user's own row, and the rows of the user's business
		/// (customers: the business's rows for a business or admin account, the user's own rows for anyone else).
		/// </summary>
		public async Task SyncOfflineCacheAsync(string table = "")
		{
			await InitializeAsync();
			await client.SyncContext.PushAsync();

			// Empty preferences give filters such as BusinessId eq '', which match only rows whose
			// field is empty.
			var userId = Preferences.Get("UserId", "");
			var businessId = Preferences.Get("BusinessId", "");
			var role = Preferences.Get("Role", "");
			await PullAsync<Business>(table, null);
			await PullAsync<Service>(table, Where("BusinessId", businessId));
			// Example: with a role equal to RoleType.Business or RoleType.Admin and BusinessId b1,
			// the pull takes customers whose BusinessId is 'b1'; every other role takes those
			// whose UserId is the user's.
			await PullAsync<Customer>(table, role == RoleType.Business || role == RoleType.Admin ? Where("BusinessId", businessId) : Where("UserId", userId));
			await PullAsync<Calendar>(table, Where("BusinessId", businessId));
			await PullAsync<Appointment>(table, null);
			await PullAsync<User>(table, Where("Id", userId));
			await PullAsync<BusinessSetting>(table, Where("BusinessId", businessId));
		}

		Task PullAsync<T>(string table, string query)
		{
			// Names are compared with the type name ignoring case, so "customer" pulls only
			// Customer and an unknown name pulls nothing.
			if (string.IsNullOrEmpty(table) || string.Equals(table, typeof(T).Name, StringComparison.OrdinalIgnoreCase))
			{
				return client.GetSyncTable<T>().PullAsync(null, query);
			}
			return Task.CompletedTask;
		}

		static string Where(string field, string value)
		{
			// Single quotes are doubled for OData, so O'Neil becomes 'O''Neil'.
			return "$filter=" + field + " eq '" + value.Replace("'", "''") + "'";
		}

		public async Task PurgeOfflineCacheAsync()
		{
			await InitializeAsync();
			// Passing true also discards operations that were not yet pushed.
			await client.GetSyncTable<Business>().PurgeAsync(true);
			await client.GetSyncTable<Service>().PurgeAsync(true);
			await client.GetSyncTable<Customer>().PurgeAsync(true);
			await client.GetSyncTable<Calendar>().PurgeAsync(true);
			await client.GetSyncTable<Appointment>().PurgeAsync(true);
			await client.GetSyncTable<User>().PurgeAsync(true);
			await client.GetSyncTable<BusinessSetting>().PurgeAsync(true);
		}
	}
}
