/*
 * Shows a list of items from App.Database that can be switched between two groups, keeping items
 * whose IsNews flag is true when App.SegmentSelected is 0 and false otherwise, newest Date first.
 * Android switches groups with buttons and underlines, and iOS with a segmented control. Both
 * write the choice into the shared App.SegmentSelected and then rebind the list. Each appearance
 * and each pull-to-refresh awaits a download through FunctionDownloadWsToDb before rebinding.
 * Connectivity events are subscribed in OnAppearing and removed in OnDisappearing, and they slide
 * an offline label in or out.
 */
using System;

using LorraZo.Extensions;
using LorraZo.Models;
using LorraZo.Resources;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace LorraZo.Views
{
    public partial class HomeNews : ContentPage
    {
        /// <summary>
        /// Blocks further taps while a detail page is being pushed, and is cleared once PushAsync
        /// completes.
        /// </summary>
        bool _userTapped;

        LoadingPopup loadingPage = new LoadingPopup();
        public HomeNews()
        {
           InitializeComponent();

            // Only one of the two segment controls is shown, chosen by platform.
            if (Device.RuntimePlatform == "Android")
            {
                SegmentedControlViewAndroid.IsVisible = true;
                SegmentedControlViewiOs.IsVisible = false;

                TabUnderline1.Color = Color.FromHex(App.PrimaryColor); 
            }
            else if (Device.RuntimePlatform == "iOS")
            {
                SegmentedControlViewAndroid.IsVisible = false;
                SegmentedControlViewiOs.IsVisible = true;

                // A dark OS theme gives the iOS control a gray tint and the secondary background
                // color.
                var osTheme = DependencyService.Get<Services.IEnvironment>().GetOperatingSystemTheme();

                if (osTheme == Services.Theme.Dark)
                {
                    SegmentedControlViewiOs.TintColor = Color.Gray;
                    SegmentedControlViewiOs.BackgroundColor = Color.FromHex(App.SecondaryBackgroundColor);
                }

                // Options are added in this order, so the first option is segment 0, which
                // BindingListView maps to IsNews true.
                SegmentedControlViewiOs.Children.Add(new Plugin.Segmented.Control.SegmentedControlOption { Text = AppResources.HomeNewsNovita });
                SegmentedControlViewiOs.Children.Add(new Plugin.Segmented.Control.SegmentedControlOption { Text = AppResources.HomeNewsEventi });
            }
        }

        private void SegmentedControlViewiOs_OnSegmentSelected(object sender, Plugin.Segmented.Event.SegmentSelectEventArgs e)
        {
            if (Device.RuntimePlatform == "iOS")
            {
                App.SegmentSelected = e.NewValue;

                BindingListView();
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Pairs with the subscription in OnAppearing, so handlers do not pile up across
            // repeated appearances.
            Connectivity.ConnectivityChanged -= Connectivity_ConnectivityChanged;
        }

        async void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            // Only full Internet access counts as online, so any other NetworkAccess value shows
            // the label.
            App.isInternetAccess = Connectivity.NetworkAccess == NetworkAccess.Internet;

            if (!App.isInternetAccess)
            {
                lblInternetConnection.IsVisible = true;

                // Going offline shows the label and then slides it to its resting position over
                // 750 ms. Going online slides it 100 units down and hides it only after the
                // animation ends.
                await lblInternetConnection.TranslateTo(0, 0, 750);
            }
            else
            {
                await lblInternetConnection.TranslateTo(0, 100, 750);

                lblInternetConnection.IsVisible = false;
            }
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            App.isInternetAccess = Connectivity.NetworkAccess == NetworkAccess.Internet;

            Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;

            lblInternetConnection.IsVisible = !App.isInternetAccess;

            var functionDownloadWsToDb = new Services.FunctionDownloadWsToDb();

            // The download is awaited before binding, so the list reads the database after it has
            // been updated.
            await functionDownloadWsToDb.DownloadFromWsNews();

            BindingListView();
        }

        void BindingListView()
        {
            // The list and label are UI elements, so they are updated on the main thread even when
            // this is called after an await.
            Device.BeginInvokeOnMainThread(() =>
            {
                var ItemSource = App.Database.GetNewsList();

                // For example, segment 1 (or any value other than 0) keeps only items with IsNews
                // false.
                if (App.SegmentSelected == 0)
                {
                    //Notizie
                    ItemSource = ItemSource.Where(x => x.IsNews == true).OrderByDescending(o => o.Date).ToList();
                }
                else
                {
                    //Eventi
                    ItemSource = ItemSource.Where(x => x.IsNews == false).OrderByDescending(o => o.Date).ToList();
                }

                lstViewNews.ItemsSource = ItemSource;

                // A label is shown when the filtered list is empty.
                lblViewTickets.IsVisible = (ItemSource.Count <= 0);
            });
        }

        /// <summary>
        /// Items dated today show only the time, and items from other days show only the date, both
        /// in short culture format.
        /// </summary>
        string SmartDate(DateTime DateTimeInput)
        {
            if (DateTimeInput.Date == DateTime.Today)
            {
                return DateTimeInput.ToShortTimeString();
            }
            else
                return DateTimeInput.ToShortDateString();
        }

        async void lstViewNews_Refreshing(object sender, EventArgs e)
        {
            Preferences.Set("NewsTableToDowload", true);

            var functionDownloadWsToDb = new Services.FunctionDownloadWsToDb();

            await functionDownloadWsToDb.DownloadFromWsNews();

            BindingListView();

            // Stops the refresh spinner only after the list has been rebound.
            lstViewNews.EndRefresh();
        }

        private async void lstViewNews_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (_userTapped) return;

            var item = e.Item as NewsListTable;

            if (item is null) return;

            _userTapped = true;

            await Navigation.PushAsync(new NewsDetailPage(item));

            _userTapped = false;

            lstViewNews.SelectedItem = null;
        }

        private void SegmentedControlView_Tab_Clicked(object sender, EventArgs e)
        {
            // TabIndex 1 selects segment 1, and any other index selects segment 0. The inactive
            // tab's underline is made transparent.
            if ((sender as Button).TabIndex == 1)
            {
                App.SegmentSelected = 1;

                TabUnderline2.Color = Color.FromHex(App.PrimaryColor);
                TabUnderline1.Color = Color.Transparent;
                TabUnderline1.BackgroundColor = Color.Transparent;
            }
            else
            {
                App.SegmentSelected = 0;

                TabUnderline1.Color = Color.FromHex(App.PrimaryColor);
                TabUnderline2.Color = Color.Transparent;
                TabUnderline2.BackgroundColor = Color.Transparent;
            }

            BindingListView();
        }
    }

}
