namespace LorraZo.Models
{
    public class Service
    {
        public string Id { get; set; }
        public string BusinessId { get; set; }
        public string ServiceName { get; set; }
        /// <summary>
        /// Length of one booking, in minutes.
        /// </summary>
        public int Duration { get; set; }
        public int Capacity { get; set; }
        /// <summary>
        /// "#RRGGBB".
        /// </summary>
        public string Color { get; set; }
    }
}
