using LorraZo.Services;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LorraZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImportContactPage : PopupPage    
    {

        TaskCompletionSource<bool> taskCompletionSource;
        public Task PopupClosedTask => taskCompletionSource.Task;

        public string SearchText { get; set; }
        public ObservableCollection<Models.Contact> Contacts { get; set; }
        public ObservableCollection<Models.Contact> FilteredContacts
        {
            get
            {
                // With a non-empty search this builds a new, separate collection, so contacts
                // loaded after typing appear only on the next text change; with empty text the
                // live Contacts is returned. It is read under the lock that the loads write under.
                lock (Contacts)
                    return !String.IsNullOrEmpty(SearchText)
                    ? new ObservableCollection<Models.Contact>(Contacts?.ToList().Where(s => !String.IsNullOrEmpty(s.Name) && s.Name.ToLower().Contains(SearchText.ToLower())))
                    : Contacts;
            }
        }

        private IContactsService _contactService;

        LoadingPopup loadingPage = new LoadingPopup();

        public ImportContactPage(IContactsService contactService)
        {
            InitializeComponent();

            if (Device.RuntimePlatform == "Android")
            {
                HasSystemPadding = true;
                SystemPaddingSides = Rg.Plugins.Popup.Enums.PaddingSide.Bottom;
                // On Android the bottom spacer takes the system padding height so the list stays
                // clear of it.
                BottomSpace.HeightRequest = SystemPadding.Bottom;
            }

            // Cleared up front so a caller reading App.ImportContact after close sees null unless
            // a contact was tapped.
            App.ImportContact = null;

            _contactService = contactService;

            Contacts = new ObservableCollection<Models.Contact>();

            // Contacts is filled from the service's load callbacks, so the list view may read it
            // while it is written; this registers a lock so both go through the callback below.
            BindingBase.EnableCollectionSynchronization(Contacts, null, ObservableCollectionCallback);

            _contactService.OnContactLoaded += OnContactLoaded;
            Navigation.PushPopupAsync(loadingPage);
            // Not awaited, so the list fills in as each contact is added; LoadContacts removes the
            // loading popup once the load is over.
            LoadContacts();
            ListViewImportContact.ItemsSource = FilteredContacts;
        }

        void ObservableCollectionCallback(System.Collections.IEnumerable collection,
         object context,
         Action accessMethod,
         bool writeAccess)
        {
            // Every read and write the list view makes on Contacts is run under a lock on the
            // collection itself, keeping one access at a time.
            lock (collection)
            {
                accessMethod?.Invoke();
            }
        }

        private void OnContactLoaded(object sender, ContactEventArgs e)
        {
            //this gets fired as each contact is loaded, maybe on another thread: the write takes
            //the lock that the list view's reads take
            lock (Contacts)
                Contacts.Add(e.Contact);
        }

        private async Task LoadContacts()
        {
            //this method loads all of the contacts asynchronously
            try
            {
                await _contactService.RetrieveContactsAsync();
            }
            catch (System.Threading.Tasks.TaskCanceledException)
            {
                //this happens when the load is cancelled
            }
            catch (System.Exception e)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(e, new Dictionary<string, string> { { "Event", "ImportContactPage" }, { "Sub-event", "OnContactLoaded" } });
            }
            await Navigation.RemovePopupPageAsync(loadingPage);
        }

        private void filterText_TextChanged(object sender, TextChangedEventArgs e)
        {
            SearchText = e.NewTextValue;
            ListViewImportContact.ItemsSource = FilteredContacts;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // A fresh source each time the popup appears, so PopupClosedTask completes once per
            // showing.
            taskCompletionSource = new TaskCompletionSource<bool>();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Completes PopupClosedTask on close, whether a contact was tapped or the user
            // cancelled.
            taskCompletionSource.SetResult(true);
        }



        private async void BtnClose_Clicked(object sender, EventArgs e)
        {
            App.ImportContact = null;
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
        }

        private async void ListViewImportContact_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            App.ImportContact = (Models.Contact)e.Item;
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
        }
    }
}
