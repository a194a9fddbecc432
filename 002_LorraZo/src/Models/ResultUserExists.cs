namespace LorraZo.Models
{
    /// <summary>
    /// The user returned by the UserExists API; the API returns null for an unknown user.
    /// </summary>
    public class ResultUserExists
    {
        public string UserId { get; set; }
        public string BusinessId { get; set; }
        public string Role { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Image { get; set; }
        public string FiscalCode { get; set; }
        public string MemberId { get; set; }
        public string MobileKey { get; set; }
    }
}
