using System;

namespace LorraZo.Models
{
    /// <summary>
    /// A news item or event as the portal's /api/news and /api/events return it; Url is relative
    /// to the portal.
    /// </summary>
    public class ItemNews
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Image { get; set; }
        public string Url { get; set; }
        public DateTime Date { get; set; }
        public string Category { get; set; }
    }
}
