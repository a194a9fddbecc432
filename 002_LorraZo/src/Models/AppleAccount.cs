/*
 * Data of a Sign in with Apple account, and the states a credential check can report.
 */
namespace LorraZo.Models
{
    public class AppleAccount
    {
        public string UserId { get; set; }
        public string Email { get; set; }
        public string Token { get; set; }
        public string Firstname { get; set; }
        public string Lastname { get; set; }
    }

    public enum AppleSignInCredentialState
    {
        Authorized,
        Revoked,
        NotFound
    }
}
