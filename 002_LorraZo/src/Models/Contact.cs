namespace LorraZo.Models
{
    /// <summary>
    /// A contact read from the device's address book.
    /// </summary>
    public class Contact
    {
        public string Name { get; set; }
        public string[] Emails { get; set; }
        public string[] PhoneNumbers { get; set; }
        /// <summary>
        /// Local path of the contact's photo.
        /// </summary>
        public string Image { get; set; }
    }
}
