/*
 * Shows the services read from the cloud service and opens a modal detail page to add or edit one.
 * Each time the page appears, Refresh reads every Service row from the cloud table into the bound
 * collection. It then switches between the empty-state area and the list, and records in
 * App.HasService whether any rows exist. The add button and item taps share one flag so only one
 * modal push runs at a time.
 */
using LorraZo.Helpers;
using System;
using System.Threading.Tasks;
using LorraZo.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Microsoft.AppCenter.Crashes;
using Xamarin.Essentials;
using LorraZo.Abstractions;
using Syncfusion.ListView.XForms;
using Microsoft.WindowsAzure.MobileServices;
using Plugin.Multilingual;
using LorraZo.Resources;

namespace LorraZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ServicesListPage : ContentPage
    {
        /// <summary>
        /// Set while a modal push is awaited; another click or tap in that window returns at once,
        /// so two detail pages cannot stack.
        /// </summary>
        bool _userTapped;
        private ICloudService cloudService;

        private ObservableRangeCollection<Service> services;
        public ObservableRangeCollection<Service> Services
        {
            // Created on first read, so Refresh and the list binding never see null.
            get { return services ?? (services = new ObservableRangeCollection<Service>()); }
            set
            {
                if (services != value)
                {
                    services = value;
                }
            }
        }

        public ServicesListPage ()
        {
            InitializeComponent();

            if (App.IsPortal)
            {
                // Portal mode swaps the empty-state text and disables adding.
                lblnoitems.Text = AppResources.ServiceListPageNoItemsIsPortalMessage;
                BtnAddService.IsEnabled = false;
                BtnAddService.IconImageSource = null;
            }

            cloudService = ServiceLocator.Instance.Resolve<ICloudService>();
        }

        private async Task Refresh()
        {
            ICloudTable<Service> table = await cloudService.GetTableAsync<Service>();
            Services.ReplaceRange(await table.ReadAllItemsAsync());
        
            listView.ItemsSource = Services;

            // For example, zero rows shows the empty area, hides the list and sets App.HasService
            // to false.
            NoItemsArea.IsVisible = Services.Count <= 0;
            ListViewArea.IsVisible = !NoItemsArea.IsVisible;

            App.HasService = ListViewArea.IsVisible;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, so the list is reread whenever the page comes back into
            // view.
            await Refresh();
        }

        private async void BtnAddService_Clicked(object sender, EventArgs e)
        {
            if (_userTapped) return;
            try
            {
                _userTapped = true;
                // Passes null here, unlike the tapped item passed in listView_ItemTapped.
                await Navigation.PushModalAsync(new NavigationPage(new ServiceDetailPage(null)));
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
            finally
            {
                // Cleared in finally so a failed push does not leave the page ignoring input.
                _userTapped = false;
            }
        }

        private async void listView_ItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            if (_userTapped) return;
            try
            {
                _userTapped = true;
                await Navigation.PushModalAsync(new NavigationPage(new ServiceDetailPage((Service)e.ItemData)));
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
