using System;

namespace LorraZo.Models
{
    public class Business
    {
        public string Id { get; set; }
        public string Businessname { get; set; }
        public string Description { get; set; }
        public string Address { get; set; }
        public string Phone { get; set; }
        public string Email { get; set; }
        /// <summary>
        /// Places that can be booked at the same time; 0 means no limit.
        /// </summary>
        public int Resources { get; set; }
        public bool IsDisabled { get; set; }
        public DateTime PurchaseLastValidCheck { get; set; }
        public DateTime RegisterDate { get; set; }
        public int FreeUseDays { get; set; }
    }
}
