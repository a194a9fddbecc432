using System;
using System.Linq;
using System.Threading.Tasks;
using Android.Provider;
using LorraZo.Models;
using LorraZo.Services;

namespace LorraZo.Droid.Services
{
    /// <summary>
    /// Reads the phone's address book, raising OnContactLoaded for each contact.
    /// </summary>
    public class ContactsService : IContactsService
    {
        public event EventHandler<ContactEventArgs> OnContactLoaded;

        public Task RetrieveContactsAsync()
        {
            foreach (var contact in AddressBook.Contacts.ToList())
            {
                OnContactLoaded?.Invoke(this, new ContactEventArgs(new Contact
                {
                    Name = contact.Name,
                    Emails = contact.Emails,
                    PhoneNumbers = contact.PhoneNumbers,
                    Image = contact.PhotoPath
                }));
            }
            return Task.CompletedTask;
        }
    }
}
