/*
 * Wraps one type as two Mobile Apps tables from the client that AzureCloudService passes in: a
 * sync table for the local cache and a plain table for direct server calls. The cache methods need
 * the sync context initialized, which GetTableAsync does before building the table.
 */
namespace LorraZo.Services
{
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading.Tasks;
	using LorraZo.Abstractions;
	using Microsoft.WindowsAzure.MobileServices;
	using Microsoft.WindowsAzure.MobileServices.Sync;

	/// <summary>
	/// A table of the offline cache (pushed by the next sync), with online reads and writes that go to the server
	/// directly.
	/// </summary>
	public class AzureCloudTable<T> : ICloudTable<T>
	{
		readonly IMobileServiceTable<T> table;
		readonly IMobileServiceSyncTable<T> syncTable;

		public AzureCloudTable(MobileServiceClient client)
		{
			table = client.GetTable<T>();
			syncTable = client.GetSyncTable<T>();
		}

		public async Task<ICollection<T>> ReadAllItemsAsync()
		{
			return (await syncTable.ReadAsync()).ToList();
		}

		public Task<T> ReadItemAsync(string id)
		{
			return syncTable.LookupAsync(id);
		}

		public Task<T> ReadItemOnlineAsync(string id)
		{
			return table.LookupAsync(id);
		}

		// query: "$filter=..." as the server takes it.
		public async Task<ICollection<T>> ReadFilteredItemsOnlineAsync(string query)
		{
			return (await table.ReadAsync<T>(query)).ToList();
		}

		public Task CreateItemAsync(T item)
		{
			return syncTable.InsertAsync(item);
		}

		public async Task<T> UpsertItemAsync(T item)
		{
			// Reads the Id property by reflection, so T needs a public string property named Id,
			// or GetProperty gives null and the call throws; a null or empty Id inserts, and any
			// other value updates.
			if (string.IsNullOrEmpty(typeof(T).GetProperty("Id").GetValue(item) as string))
			{
				await syncTable.InsertAsync(item);
			}
			else
			{
				await syncTable.UpdateAsync(item);
			}
			return item;
		}

		public Task UpdateItemAsync(T item)
		{
			return syncTable.UpdateAsync(item);
		}

		public Task DeleteItemAsync(T item)
		{
			return syncTable.DeleteAsync(item);
		}

		public Task UpdateItemOnlineAsync(T item)
		{
			return table.UpdateAsync(item);
		}

		public Task DeleteItemOnlineAsync(T item)
		{
			return table.DeleteAsync(item);
		}
	}
}
