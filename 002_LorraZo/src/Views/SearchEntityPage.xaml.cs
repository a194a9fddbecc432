/*
 * Lists the app's customers from the cloud table and lets the user search them, open one, or add a
 * new one. Each time the page appears, Refresh reads every customer, drops duplicates, fills
 * Customers and binds it to listView, which groups the rows by initial and sorts them by full
 * name. Search bar changes re-run a filter over that data. The constructor flag decides whether
 * tapping a customer opens it for editing or moves on to choosing a service. The _userTapped flag
 * is shared by the tap and add handlers so a second press cannot start another navigation while
 * one is running.
 */
using LorraZo.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LorraZo.Helpers;
using LorraZo.Models;
using LorraZo.Abstractions;
using Syncfusion.ListView.XForms;
using System.Timers;
using Microsoft.AppCenter.Crashes;
using Plugin.Multilingual;
using Rg.Plugins.Popup.Services;

namespace LorraZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchEntityPage : ContentPage
    {
        /// <summary>
        /// Set while a tap or the add action sheet is being handled; both handlers return early
        /// while it is true.
        /// </summary>
        bool _userTapped = false;
        ICloudService cloudService;

        /// <summary>
        /// When true, the page title changes and a tap opens AddCustomerPage modally instead of
        /// pushing ChooseServicePage.
        /// </summary>
        bool IsCRUD = false;


        public SearchEntityPage(bool iscrudmanagement = false)
        {
            InitializeComponent();
            this.IsCRUD = iscrudmanagement;

            this.cloudService = ServiceLocator.Instance.Resolve<ICloudService>();

            this.listView.DataSource.GroupDescriptors.Add(new Syncfusion.DataSource.GroupDescriptor()
            {
                PropertyName = "Fullname",
                KeySelector = (object obj1) =>
                {
                    // The group key is the upper-cased first character of Fullname, e.g. "maria"
                    // goes under "M". This needs every item to be a Customer with a non-empty
                    // Fullname.
                    var item = (obj1 as Customer);
                    return item.Fullname[0].ToString().ToUpper();
                },
            });
              
            this.listView.DataSource.SortDescriptors.Add(new Syncfusion.DataSource.SortDescriptor
            {
                PropertyName = "Fullname",
                Direction = Syncfusion.DataSource.ListSortDirection.Ascending
            }); 

            if (IsCRUD)
            {
                Title = LorraZo.Resources.AppResources.SearchEntityPageTitleEditCustomer;
            }
        }

        private Helpers.ObservableRangeCollection<Customer> customers;
        /// <summary>
        /// Created on first read, so Refresh can always call ReplaceRange on it. The setter does
        /// nothing when given the same instance.
        /// </summary>
        public Helpers.ObservableRangeCollection<Customer> Customers
        {
            get
            {
                if (customers == null)
                    customers = new Helpers.ObservableRangeCollection<Customer>();

                return customers;
            }
            set
            {
                if (customers != value)
                {
                    customers = value;
                }
            }
        }

        private async Task Refresh()
        {
            ICollection<Customer> listItems;
            var table = await cloudService.GetTableAsync<Customer>();
            listItems = await table.ReadAllItemsAsync();

            // Keeps only the first customer read for each UserId, so two rows sharing a UserId
            // show once. A customer with no UserId keeps its own row.
            listItems = listItems
                    .GroupBy(d => d.UserId ?? d.Id)
                    .Select(grp => grp.First())
                    .ToList();

            // ReplaceRange swaps the whole contents of the existing collection rather than
            // creating a new one.
            Customers.ReplaceRange(listItems);

            listView.ItemsSource = Customers;

            // Exactly one of the two areas is visible: the empty message when no customers remain
            // after deduplication, the list otherwise.
            NoItemsArea.IsVisible = Customers.Count <= 0;
            ListViewArea.IsVisible = !NoItemsArea.IsVisible;
        }

        /// <summary>
        /// Runs on every appearance, so the list reloads after returning from the add or edit
        /// pages. A failed load is logged with event tags and shown as a generic error alert
        /// instead of crashing the page.
        /// </summary>
        protected async override void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                await Refresh();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex, new Dictionary<string, string> { { "Event", nameof(SearchEntityPage) }, { "Sub-event", "Refresh" } });
                await DisplayAlert(LorraZo.Resources.AppResources.GeneralDisplayAlertTitleError, LorraZo.Resources.AppResources.GeneralDisplayErrorTryAgain, LorraZo.Resources.AppResources.GeneralDisplayAlertBtnOK);
            }
        }


        void OnFilterTextChanged(object sender, TextChangedEventArgs e)
        {
            if (this.listView.DataSource != null)
            {
                // The filter is assigned again on every keystroke, and RefreshFilter re-applies it
                // to the grouped data.
                this.listView.DataSource.Filter = this.FilterContacts;
                this.listView.DataSource.RefreshFilter();
            }
        }

        /// <summary>
        /// Shows every row while the search text is null. Otherwise it keeps a row when its
        /// Fullname or Phone contains the text, ignoring case, e.g. "ann" matches "Joanna". Empty
        /// text matches every row, because Contains("") is true.
        /// </summary>
        bool FilterContacts(object obj)
        {
            if (this.searchBar == null || this.searchBar.Text == null)
            {
                return true;
            }

            var customer = obj as Customer;
            if ((customer.Fullname != null && customer.Fullname.ToLower().Contains(searchBar.Text.ToLower()))
                || (customer.Phone != null && customer.Phone.ToLower().Contains(searchBar.Text.ToLower())))
            {
                return true;
            }

            return false;
        }

        async void listView_ItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            if (e.ItemData == null) return;

            if (_userTapped) return;

            _userTapped = true;
            try
            {
                if (IsCRUD)
                {
                    await Navigation.PushModalAsync(new NavigationPage(new AddCustomerPage((Customer)e.ItemData)));
                }
                else
                {
                    await Navigation.PushAsync(new ChooseServicePage((Customer)e.ItemData));
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
            finally
            {
                // Cleared in finally, so a failed navigation does not leave taps blocked.
                _userTapped = false;
            }
        }

        async void BtnAddEntity_Clicked(object sender, EventArgs e)
        {
            if (_userTapped) return;

            _userTapped = true;

            var action = await DisplayActionSheet(
                                    LorraZo.Resources.AppResources.SearchEntityPageDisplayActionSheetContactsTitle,
                                    LorraZo.Resources.AppResources.GeneralDisplayAlertBtnCancel,
                                    null,
                                    LorraZo.Resources.AppResources.SearchEntityPageDisplayActionSheetContactsNew, LorraZo.Resources.AppResources.SearchEntityPageDisplayActionSheetContactsImport);

            // Cleared once the action sheet closes, so the guard covers only the sheet and not the
            // navigation that follows.
            _userTapped = false;

            if (action == LorraZo.Resources.AppResources.SearchEntityPageDisplayActionSheetContactsNew)
            {
                await Navigation.PushModalAsync(new NavigationPage(new AddCustomerPage(null)));
            }
            else if (action == LorraZo.Resources.AppResources.SearchEntityPageDisplayActionSheetContactsImport)
            {
                var inputPopup = new ImportContactPage(App._contactsService);

                await PopupNavigation.Instance.PushAsync(inputPopup, true);

                // Waits until the popup closes, then reads App.ImportContact, which holds the
                // contact chosen there or null when none was chosen.
                await inputPopup.PopupClosedTask;

                if (App.ImportContact != null)
                {
                    var newCustomer = new Customer();

                    try
                    {
                        newCustomer.Fullname = App.ImportContact.Name;
                        // Takes the first email, or "" when there is none. The trailing ?? also
                        // turns a null first entry into "".
                        newCustomer.Email = (App.ImportContact.Emails.Length > 0 ? App.ImportContact.Emails[0] : "") ?? "";
                        newCustomer.Phone = (App.ImportContact.PhoneNumbers.Length > 0 ? App.ImportContact.PhoneNumbers[0] : "") ?? "";
                        newCustomer.Image = App.ImportContact.Image ?? "";
                        newCustomer.Firstname = "";
                        newCustomer.Lastname = "";
                        newCustomer.DeviceId = "";

                        newCustomer.Email = newCustomer.Email ?? "";
                        newCustomer.Phone = newCustomer.Phone ?? "";
                    }
                    catch(Exception ex)
                    {
                        Crashes.TrackError(ex);
                    }
                    finally
                    {
                        // In finally, so AddCustomerPage opens even when copying the contact
                        // fails, prefilled with whatever fields were set before the error.
                        await Navigation.PushModalAsync(new NavigationPage(new AddCustomerPage(newCustomer)));
                    }
                }
            }
        }
    }
}
