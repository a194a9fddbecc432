using System;

namespace LorraZo.Models
{
    /// <summary>
    /// A free slot offered for booking.
    /// </summary>
    public class Availability
    {
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public string StartTimeLabel { get; set; }
        public string EndTimeLabel { get; set; }
        public int Remaining { get; set; }
        public int Capacity { get; set; }
    }
}
