/*
 * Credentials sent to the custom login of ICloudService.
 */
namespace LorraZo.Models
{
    public class UserAccount
    {
        public string Username { get; set; }
        public string Password { get; set; }
    }
}
