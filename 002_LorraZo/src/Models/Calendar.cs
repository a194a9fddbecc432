using System;

namespace LorraZo.Models
{
    /// <summary>
    /// One opening window of a business on a weekday.
    /// </summary>
    public class Calendar
    {
        public string Id { get; set; }
        public string BusinessId { get; set; }
        /// <summary>
        /// System.DayOfWeek number, Sunday = 0.
        /// </summary>
        public int DayOfWeek { get; set; }
        public TimeSpan StartTime { get; set; }
        public TimeSpan EndTime { get; set; }
    }
}
