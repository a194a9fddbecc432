using System;
using System.Threading.Tasks;

namespace LorraZo.Services
{
    /// <summary>
    /// Reads the device's contacts, raising OnContactLoaded once per contact.
    /// </summary>
    public interface IContactsService
    {
        event EventHandler<ContactEventArgs> OnContactLoaded;
        Task RetrieveContactsAsync();
    }
}
