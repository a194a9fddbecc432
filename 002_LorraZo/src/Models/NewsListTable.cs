using System;

namespace LorraZo.Models
{
    /// <summary>
    /// A portal news item or event kept in the local database. News and events share the table,
    /// so GUId is not a key: their ids may repeat across the two lists.
    /// </summary>
    public class NewsListTable
    {
        public string GUId { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Image { get; set; }
        public string Url { get; set; }
        public DateTime Date { get; set; }
        public string Category { get; set; }
        public bool IsNews { get; set; }
    }
}
