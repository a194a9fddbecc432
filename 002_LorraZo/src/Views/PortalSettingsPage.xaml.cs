using System;
using LorraZo.Resources;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LorraZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PortalSettingsPage : ContentPage
    {
        public PortalSettingsPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            LoadStatus();
        }

        // Connected while a portal MemberId is stored.
        void LoadStatus()
        {
            var connected = !string.IsNullOrWhiteSpace(Preferences.Get("MemberId", ""));
            itemStatus.Text = connected ? AppResources.PortalSettingsPageLabelConnected : AppResources.PortalSettingsPageLabelDisconnected;
            itemUserKey.Detail = Preferences.Get("MobileKey", "");
            BtnConnect.IsVisible = !connected;
            BtnDisconnect.IsVisible = connected;
        }

        async void BtnConnect_Clicked(object sender, EventArgs e)
        {
            await Launcher.OpenAsync(new Uri(App.CdPortal + "/loginspid/"));
        }

        async void BtnDisconnect_Clicked(object sender, EventArgs e)
        {
            if (await DisplayAlert(AppResources.PortalSettingsPageDisplayAlertTitleDisconnect, AppResources.PortalSettingsPageDisplayAlertMessageDisconnect, AppResources.GeneralDisplayAlertBtnYes, AppResources.GeneralDisplayAlertBtnNo))
            {
                Preferences.Set("MemberId", "");
                Preferences.Set("MobileKey", "");
                // Sent to the user row by the next profile upload, as UserProfilePage's edits are.
                Preferences.Set("UserProfilePreferencesToUpload", true);
                LoadStatus();
            }
        }
    }
}
