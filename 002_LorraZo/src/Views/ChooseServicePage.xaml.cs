/*
 * Shows the services a customer can choose from and opens a booking page for the tapped one. Each
 * time the page appears, the list is reloaded from the service table. Business-role users get
 * every row. Other users get an online query filtered by the customer's BusinessId, which needs
 * internet access and reports failures through an alert and crash tracking. A flag makes the tap
 * handler ignore new taps while a navigation is still pending.
 */
using LorraZo.Abstractions;
using LorraZo.Helpers;
using LorraZo.Models;
using LorraZo.Resources;
using LorraZo.Views;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LorraZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChooseServicePage : ContentPage
    {
        /// <summary>
        /// Set while a tap's navigation runs and cleared in the finally block, so later taps still
        /// work even if the push throws.
        /// </summary>
        private bool _userTapped;
        LorraZo.Abstractions.ICloudService cloudService = null;

        ObservableRangeCollection<Service> services = null;
        public ObservableRangeCollection<Service> Services
        {
            // Created on first read, so Refresh can call ReplaceRange without checking for null.
            get => services ?? (services = new ObservableRangeCollection<Service>());
            set { if (services != value) { services = value; } }
        }

        Customer CurrentCustomer = new Customer();

        public ChooseServicePage(Customer currentCustomer)
        {
            InitializeComponent();

            cloudService = ServiceLocator.Instance.Resolve<ICloudService>();

            CurrentCustomer = currentCustomer;
        }

        private async System.Threading.Tasks.Task Refresh()
        {
            LorraZo.Abstractions.ICloudTable<Service> serviceTable = await cloudService.GetTableAsync<Service>();

            if (App.IsBusinessRole)
            {
                // In the business role, every service row is loaded, with no filter by business.
                Services.ReplaceRange(await serviceTable.ReadAllItemsAsync());

                listView.ItemsSource = Services;

                // The two areas are shown one at a time, and the empty-state area appears only
                // when no services were read.
                NoItemsArea.IsVisible = Services.Count <= 0;
                ListViewArea.IsVisible = !NoItemsArea.IsVisible;
            }
            else
            {
                if (Xamarin.Essentials.Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    try
                    {
                        //mobile online
                        string filter = "$filter=" + "BusinessId" + " eq " + "'" + CurrentCustomer.BusinessId?.Replace("'", "''") + "'";

                        // The filter above doubles single quotes, so a BusinessId such as O'Neil
                        // becomes 'O''Neil' inside the OData string literal.
                        Services.ReplaceRange(await serviceTable.ReadFilteredItemsOnlineAsync(filter));

                        listView.ItemsSource = Services;

                        NoItemsArea.IsVisible = Services.Count <= 0;
                        ListViewArea.IsVisible = !NoItemsArea.IsVisible;
                    }
                    catch (Exception ex)
                    {
                        // Track unknown error.
                        Crashes.TrackError(ex, new Dictionary<string, string> { { "Event", "ChooseServicePage" }, { "Sub-event", nameof(Refresh) } });

                        await DisplayAlert(AppResources.GeneralDisplayAlertTitleError, AppResources.GeneralDisplayErrorTryAgain, AppResources.GeneralDisplayAlertBtnOK);

                    }
                }
                else
                {
                    //no internet
                    await DisplayAlert(AppResources.GeneralDisplayAlertTitleNoNetwork, AppResources.GeneralDisplayAlertMessageNoNetwork, AppResources.GeneralDisplayAlertBtnOK);

                }
            }
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Runs on every appearance, including the return from the modal booking page, so the
            // list is read again each time.
            await Refresh();
        }

        private async void listView_ItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            if (_userTapped)
                return;

            _userTapped = true;

            try
            {
                Service selectedService = (Service)e.ItemData;

                // Wrapping the booking page in a NavigationPage gives the modal its own navigation
                // stack.
                await Navigation.PushModalAsync(new NavigationPage(new BookingFromBusinessPage(CurrentCustomer, selectedService, null)));
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
            finally
            {
                _userTapped = false;
            }
        }
    }
}
