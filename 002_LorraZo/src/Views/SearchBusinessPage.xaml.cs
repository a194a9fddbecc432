/*
 * Shows a searchable, alphabetically grouped list of businesses that offer at least one service
 * with a positive duration. Each time the page appears, Refresh reloads services and businesses
 * from the cloud service and swaps the result into the bound collection. Typing in the search bar
 * re-filters the list by name or description. Tapping a business looks up its customer record and
 * opens the service chooser for it.
 */
using LorraZo.Abstractions;
using LorraZo.Helpers;
using LorraZo.Models;
using LorraZo.Resources;

using Rg.Plugins.Popup.Extensions;

using Syncfusion.DataSource;
using Syncfusion.ListView.XForms;

using System;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Microsoft.AppCenter.Crashes;
using System.Collections.Generic;

namespace LorraZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchBusinessPage : ContentPage
    {
		#region Properties

		/// <summary>
		/// Set while a tap is being handled so that further taps are ignored until the finally
		/// block clears it.
		/// </summary>
		private bool _userTapped;
		private ICloudService cloudService;
        ObservableRangeCollection<Business> businesses;
        readonly LoadingPopup loadingPage = new LoadingPopup();
        /// <summary>
        /// Created lazily on first read. The setter skips assigning the same reference and raises
        /// no change notification.
        /// </summary>
        public ObservableRangeCollection<Business> Businesses
        {
            get
            {
                return businesses ?? (businesses = new ObservableRangeCollection<Business>());
            }
            set
            {
                if (businesses == value)
                {
                    return;
                }
                businesses = value;
            }
        }

		#endregion

		#region Constructors

		public SearchBusinessPage()
        {
			InitializeComponent();

			cloudService = ServiceLocator.Instance.Resolve<ICloudService>();

			// Groups items under the upper-cased first character of Businessname, so "acme" and
			// "Alpha" both fall under "A".
			listView.DataSource.GroupDescriptors.Add(new GroupDescriptor()
			{
				PropertyName = "Businessname",
				KeySelector = (object obj1) =>
				{
					var item = (obj1 as Business);
					return item.Businessname[0].ToString().ToUpper();
				}
			});

			// Sorts ascending by name, so items within each letter group appear in alphabetical
			// order.
			listView.DataSource.SortDescriptors.Add(new SortDescriptor()
			{
				PropertyName = "Businessname",
				Direction = ListSortDirection.Ascending
			});
		}

		#endregion

		#region Methods

		/// <summary>
		/// Without internet it only shows an alert and leaves the current list as it is.
		/// </summary>
		private async Task Refresh()
        {
			// Do we have internet connection?
			if (Connectivity.NetworkAccess != NetworkAccess.Internet)
			{
				await DisplayAlert(AppResources.GeneralDisplayAlertTitleNoNetwork, AppResources.GeneralDisplayAlertMessageNoNetwork, AppResources.GeneralDisplayAlertBtnOK);
				return;
			}

			try
			{
				// Get first if there are services
				string filter = "$filter=Duration gt 0";
				// The OData filter keeps only services whose Duration is greater than zero, read
				// online.
				var services = await (await cloudService.GetTableAsync<Service>()).ReadFilteredItemsOnlineAsync(filter);
				var servicesIds = services.Select(n => n.BusinessId);

				var businessList = await (await cloudService.GetTableAsync<Business>()).ReadAllItemsAsync();
				// Keeps a business only if it is not disabled and its Id appears among those
				// services' BusinessIds. A disabled business, or one whose services all have zero
				// duration, is dropped.
				Businesses.ReplaceRange(businessList.Where(x => x.IsDisabled == false &&
															   servicesIds.Contains(x.Id)));

				listView.ItemsSource = Businesses;
				// Shows the empty-state area when nothing matched and the list area otherwise.
				NoItemsArea.IsVisible = (Businesses.Count <= 0);
				ListViewArea.IsVisible = !NoItemsArea.IsVisible;
			}
			catch (Exception ex)
			{
				Crashes.TrackError(ex, new Dictionary<string, string>
				{
					{ "Event", nameof (SearchBusinessPage) },
					{ "Sub-event", "Refres" }
				});
				await DisplayAlert(AppResources.GeneralDisplayAlertTitleError, AppResources.GeneralDisplayErrorTryAgain, AppResources.GeneralDisplayAlertBtnOK);
			}
		}

		#endregion

		#region Event Handlers

		/// <summary>
		/// Reloads on every appearance, including when the user returns from ChooseServicePage.
		/// </summary>
		protected override async void OnAppearing()
        {
            base.OnAppearing();
			await Refresh();
        }

        private void OnFilterTextChanged(object sender, TextChangedEventArgs e)
        {
            if (listView.DataSource != null)
            {
                // Sets the predicate again on each keystroke. RefreshFilter re-evaluates it
                // against the current search text.
                listView.DataSource.Filter = this.FilterContacts;
                listView.DataSource.RefreshFilter();
            }
        }

        private bool FilterContacts(object obj)
        {
            // A null search text lets every business through.
            if (searchBar == null || searchBar.Text == null)
            {
                return true;
            }

            var business = obj as Business;
            // Case-insensitive substring match on name or description. For example, "spa" matches
            // "Day Spa", and a null name or description is skipped.
            if ((business.Businessname != null && business.Businessname.ToLower().Contains(searchBar.Text.ToLower())) || (business.Description != null && business.Description.ToLower().Contains(searchBar.Text.ToLower())))
            {
                return true;
            }

            return false;
        }

		private async void listView_ItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
		{
			if (e.ItemData == null)
				return;

			if (_userTapped)
				return;
			_userTapped = true;

			try
			{
				// Reads every customer and takes the first one whose BusinessId equals the tapped
				// business's Id.
				var customer = (await (await cloudService.GetTableAsync<Customer>()).ReadAllItemsAsync()).Where(i => i.BusinessId == (e.ItemData as Business).Id).FirstOrDefault();
				if(customer != null)
					await Navigation.PushAsync(new ChooseServicePage(customer));
				else
					await DisplayAlert(AppResources.GeneralDisplayAlertTitleError, AppResources.GeneralErrorCustomerNotFound, AppResources.GeneralDisplayAlertBtnOK);
			}
			catch (Exception ex)
			{
				Crashes.TrackError(ex);
				await DisplayAlert(AppResources.GeneralDisplayAlertTitleError, AppResources.GeneralDisplayErrorTryAgain, AppResources.GeneralDisplayAlertBtnOK);
			}
			finally
			{
				// Cleared even after a failure, so the user can tap again.
				_userTapped = false;
			}
		}

		#endregion
	}
}
