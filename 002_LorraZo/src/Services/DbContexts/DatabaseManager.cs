using System.Collections.Generic;
using LorraZo.Models;
using SQLite;

namespace LorraZo.Services.DbContexts
{
    /// <summary>
    /// The local news table. The table itself is created by Splash and by
    /// FunctionDownloadWsToDb, which rebuild it.
    /// </summary>
    public class DatabaseManager
    {
        readonly SQLiteConnection database;

        public DatabaseManager(string dbPath)
        {
            database = new SQLiteConnection(dbPath);
        }

        public List<NewsListTable> GetNewsList()
        {
            return database.Table<NewsListTable>().ToList();
        }

        public void SaveNewsItem(NewsListTable item)
        {
            database.Insert(item);
        }
    }
}
