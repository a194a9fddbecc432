/*
 * A user row holding account, profile and portal link. The cache pulls it by Id. MemberId and
 * MobileKey are emptied when the portal is disconnected, and PortalSettingsPage treats a non-empty
 * stored MemberId as connected.
 */
namespace LorraZo.Models
{
    public class User
    {
        public string Id { get; set; }
        public string BusinessId { get; set; }
        public string Role { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string Provider { get; set; }
        public string Token { get; set; }
        public string Firstname { get; set; }
        public string Lastname { get; set; }
        public string Fullname { get; set; }
        public string FiscalCode { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public string Address { get; set; }
        public string Image { get; set; }
        public string DeviceId { get; set; }
        public string MemberId { get; set; }
        public string MobileKey { get; set; }
    }
}
