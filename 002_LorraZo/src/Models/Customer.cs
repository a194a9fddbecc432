/*
 * A customer row of a business, pulled per business or per user; UserId links it to the app user
 * it belongs to.
 */
namespace LorraZo.Models
{
    public class Customer
    {
        public string Id { get; set; }
        public string BusinessId { get; set; }
        public string UserId { get; set; }
        public string Firstname { get; set; }
        public string Lastname { get; set; }
        public string Fullname { get; set; }
        public string FiscalCode { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public string Address { get; set; }
        public string Image { get; set; }
        public string DeviceId { get; set; }
    }
}
