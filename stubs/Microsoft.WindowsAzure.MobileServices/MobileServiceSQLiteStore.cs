// Stand-in for the Microsoft.Azure.Mobile.Client.SQLiteStore package (not served here): the offline store, a SQLite
// file of rows (as JSON) and pending operations. Opened for each use, so it is created again after the file is deleted.
using SQLite;

namespace Microsoft.WindowsAzure.MobileServices
{
    public class MobileServiceSQLiteStore
    {
        readonly string path;

        public MobileServiceSQLiteStore(string fileName)
        {
            path = fileName;
        }

        internal SQLiteConnection Open()
        {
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
