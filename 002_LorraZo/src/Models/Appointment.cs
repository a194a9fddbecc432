/*
 * An appointment row of the cache and server, keeping the business, customer and service names
 * beside their ids, plus a start and end time.
 */
using System;

namespace LorraZo.Models
{
    public class Appointment
    {
        public string Id { get; set; }
        public string BusinessId { get; set; }
        public string BusinessName { get; set; }
        public string CustomerId { get; set; }
        public string CustomerName { get; set; }
        public string ServiceId { get; set; }
        public string ServiceName { get; set; }
        public string Color { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
    }
}
