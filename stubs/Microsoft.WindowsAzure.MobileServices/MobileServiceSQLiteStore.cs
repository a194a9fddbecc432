// Stand-in for the Microsoft.Azure.Mobile.Client.SQLiteStore package (not served here): the offline store, a SQLite
// file of rows (as JSON) and pending operations. Opened for each use, so it is created again after the file is deleted.
// Only the tables defined before use can be read or written.
using System;
using System.Collections.Generic;
using Microsoft.WindowsAzure.MobileServices.Sync;
using SQLite;

namespace Microsoft.WindowsAzure.MobileServices.SQLiteStore
{
    public static class MobileServiceSQLiteStoreExtensions
    {
        public static void DefineTable<T>(this MobileServiceSQLiteStore store)
        {
            store.Tables.Add(typeof(T).Name);
        }
    }

    public class MobileServiceSQLiteStore : IMobileServiceLocalStore
    {
        readonly string path;
        internal readonly HashSet<string> Tables = new HashSet<string>();

        public MobileServiceSQLiteStore(string fileName)
        {
            path = fileName;
        }

        internal SQLiteConnection Open(string table = null)
        {
            if (table != null && !Tables.Contains(table))
            {
                throw new InvalidOperationException("Table is not defined: '" + table + "'.");
            }
            var db = new SQLiteConnection(path);
            db.CreateTable<StoreItem>();
            db.CreateTable<StoreOperation>();
            return db;
        }
    }

    [Table("items")]
    class StoreItem
    {
        // Table name and id, as "Table/Id".
        [PrimaryKey]
        public string Key { get; set; }

        [Indexed]
        public string TableName { get; set; }

        public string Id { get; set; }

        public string Json { get; set; }
    }

    // A local change not yet pushed: "insert", "update" or "delete".
    [Table("operations")]
    class StoreOperation
    {
        [PrimaryKey, AutoIncrement]
        public int Seq { get; set; }

        public string TableName { get; set; }

        public string ItemId { get; set; }

        public string Kind { get; set; }
    }
}
