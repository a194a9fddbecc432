/*
 * Page showing whether the user's account is linked to the portal, with buttons to link it through
 * the portal's login page in the browser or to unlink it. Its state is read again from the
 * MemberId and MobileKey preferences each time the page appears. Unlinking first clears both
 * fields of the user's row on the server, then the preferences, then refreshes the page.
 */
using System;
using LorraZo.Abstractions;
using LorraZo.Helpers;
using LorraZo.Models;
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
            // Runs on every appearance, so preferences that changed while the page was hidden show
            // on return.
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
            // Opens CdPortal followed by /loginspid/ outside the app; the page itself changes
            // nothing here.
            await Launcher.OpenAsync(new Uri(App.CdPortal + "/loginspid/"));
        }

        async void BtnDisconnect_Clicked(object sender, EventArgs e)
        {
            if (await DisplayAlert(AppResources.PortalSettingsPageDisplayAlertTitleDisconnect, AppResources.PortalSettingsPageDisplayAlertMessageDisconnect, AppResources.GeneralDisplayAlertBtnYes, AppResources.GeneralDisplayAlertBtnNo))
            {
                // Checked only after the user confirms; when offline, nothing is changed.
                if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    await DisplayAlert(AppResources.GeneralDisplayAlertTitleNoNetwork, AppResources.GeneralDisplayAlertMessageNoNetwork, AppResources.GeneralDisplayAlertBtnOK);
                    return;
                }
                // Written to the user row at once, so a later membership the portal writes there is not undone by a
                // pending profile upload.
                var UserTable = await ServiceLocator.Instance.Resolve<ICloudService>().GetTableAsync<User>();
                var User = await UserTable.ReadItemOnlineAsync(Preferences.Get("UserId", ""));
                User.MemberId = "";
                User.MobileKey = "";
                await UserTable.UpdateItemOnlineAsync(User);
                // Preferences are cleared only after the server update returns, so if that call
                // throws, the page still shows the account as connected.
                Preferences.Set("MemberId", "");
                Preferences.Set("MobileKey", "");
                LoadStatus();
            }
        }
    }
}
