using System;

namespace LorraZo.Models
{
    /// <summary>
    /// A row of the working-hours list: an opening window, or a closed placeholder for a day.
    /// </summary>
    public class LocalCalendar
    {
        public int DayOfWeek { get; set; }
        public string DayOfWeekName { get; set; }
        public TimeSpan StartTime { get; set; }
        public TimeSpan EndTime { get; set; }
        public bool IsOpen { get; set; }
        public bool IsEditable { get; set; }
    }
}
