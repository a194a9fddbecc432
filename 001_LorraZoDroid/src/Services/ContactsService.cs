using System;
using System.Linq;
using System.Threading.Tasks;
using LorraZo.Models;
using LorraZo.Services;

namespace LorraZo.Droid.Services
{
    /// <summary>
    /// Reads the phone's address book, raising OnContactLoaded for each contact (the address book gives no photo).
    /// </summary>
    public class ContactsService : IContactsService
    {
        public event EventHandler<ContactEventArgs> OnContactLoaded;

        public async Task RetrieveContactsAsync()
        {
            foreach (var contact in await Xamarin.Essentials.Contacts.GetAllAsync())
            {
                OnContactLoaded?.Invoke(this, new ContactEventArgs(new Contact
                {
                    Name = contact.DisplayName,
                    Emails = contact.Emails.Select(e => e.EmailAddress).ToArray(),
                    PhoneNumbers = contact.Phones.Select(p => p.PhoneNumber).ToArray()
                }));
            }
        }
    }
}
