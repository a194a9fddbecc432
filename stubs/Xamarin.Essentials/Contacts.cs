// Stand-in for Xamarin.Essentials.Contacts: the phone's address book, which the device stand-in fills.
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class ContactPhone
    {
        public ContactPhone(string phoneNumber)
        {
            PhoneNumber = phoneNumber;
        }

        public string PhoneNumber { get; set; }
    }

    public class ContactEmail
    {
        public ContactEmail(string emailAddress)
        {
            EmailAddress = emailAddress;
        }

        public string EmailAddress { get; set; }
    }

    public class Contact
    {
        /// <summary>
        /// Only the phones, emails and display name are kept; the id and name parts are dropped,
        /// while the Essentials Contact exposes each of them as a property.
        /// </summary>
        public Contact(string id, string namePrefix, string givenName, string middleName, string familyName, string nameSuffix,
            IEnumerable<ContactPhone> phones, IEnumerable<ContactEmail> email, string displayName)
        {
            Phones = phones.ToList();
            Emails = email.ToList();
            DisplayName = displayName;
        }

        public string DisplayName { get; }

        public List<ContactPhone> Phones { get; set; }

        public List<ContactEmail> Emails { get; set; }
    }

    public static class Contacts
    {
        // Device hook: the contacts on the phone.
        public static List<Contact> OnDevice { get; } = new List<Contact>();

        public static Task<IEnumerable<Contact>> GetAllAsync(CancellationToken cancellationToken = default) =>
            Task.FromResult<IEnumerable<Contact>>(OnDevice.ToList());
    }
}
