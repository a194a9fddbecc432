// Stand-in for the phone's address book (Android.Provider's contacts provider): the contacts the device holds.
using System.Collections.Generic;

namespace Android.Provider
{
    public class DeviceContact
    {
        public string Name { get; set; }

        public string[] Emails { get; set; } = new string[0];

        public string[] PhoneNumbers { get; set; } = new string[0];

        /// <summary>
        /// Path of the contact's photo file, or null.
        /// </summary>
        public string PhotoPath { get; set; }
    }

    public static class AddressBook
    {
        /// <summary>
        /// Device hook: the contacts on the phone.
        /// </summary>
        public static List<DeviceContact> Contacts { get; } = new List<DeviceContact>();
    }
}
