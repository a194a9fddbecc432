/*
 * Runs the privacy settings screen: two switches store consent choices in Preferences, one row
 * opens the privacy policy, and another deletes the signed-in account. Deletion is gated by a
 * confirmation prompt and an internet check. It then syncs the offline cache, deletes the user
 * record online, deletes every customer record, syncs again, purges the offline cache, wipes local
 * preferences, secure storage and the local database file, and finally resets the app to the login
 * screen. The cloud service and the loading popup are created once per page and shared by every
 * deletion attempt.
 */
using System;
using System.Runtime.CompilerServices;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Microsoft.AppCenter.Crashes;
using LorraZo.Extensions;
using LorraZo.Helpers;
using LorraZo.Models;
using LorraZo.Abstractions;
using System.IO;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Extensions;

namespace LorraZo.Views
{
    using Resources;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrivacySettingsPage : ContentPage
    {
        /// <summary>
        /// Resolved once in the constructor through the service locator and used for every table
        /// and sync call during deletion.
        /// </summary>
        private ICloudService cloudService;
        /// <summary>
        /// A single popup instance is reused, so both the success path and the catch path remove
        /// this same object after pushing it.
        /// </summary>
        readonly LoadingPopup loadingPage = new LoadingPopup();

        /// <summary>
        /// Page initializer
        /// </summary>
        public PrivacySettingsPage()
        {
            InitializeComponent();


            cloudService = ServiceLocator.Instance.Resolve<ICloudService>();
        }

        /// <summary>
        /// User tap on account account deletion row
        /// The app removes all user and customer's data related to the chosen account, when called.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        async void ItemDeleteAccount_Tapped(System.Object sender, System.EventArgs e)
        {

            bool responsePrompt = await DisplayAlert(
                AppResources.PrivacySettingsPageDisplayAlertTitleAccountRemoval,
                AppResources.PrivacySettingsPageDisplayAlertMessageAccountRemoval,
                AppResources.GeneralDisplayAlertBtnYes,
                AppResources.GeneralDisplayAlertBtnNo);

            if (responsePrompt == true)
            {
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    try
                    {
                        await PopupNavigation.Instance.PushAsync(loadingPage, true);

                        try
                        {
                            // A failing sync is swallowed so that unsynced local changes cannot
                            // stop the deletion from going ahead.
                            await cloudService.SyncOfflineCacheAsync(string.Empty);
                        }
                        catch { }

                        //First  delete user on AppServices then customers accounts:
                        ICloudTable<User> UserTable = await cloudService.GetTableAsync<User>();

                        // With no stored UserId the lookup receives an empty id; any exception
                        // from it ends up in the catch below.
                        string currentUserId = Preferences.Get(
                           "UserId",
                           string.Empty);

                        User user=await UserTable.ReadItemOnlineAsync(currentUserId);

                        await UserTable.DeleteItemOnlineAsync(user);

                        ICloudTable<Customer> CustomerTable = await cloudService.GetTableAsync<Customer>();

                        // Customers are removed through DeleteItemAsync rather than an Online call
                        // like the user, and the sync that follows gets a chance to push those
                        // deletions, its errors again ignored.
                        var Customers = await CustomerTable.ReadAllItemsAsync();
                        foreach (var customer in Customers)
                        {
                            await CustomerTable.DeleteItemAsync(customer);
                        }

                        //Try to sync after deletion
                        try
                        {
                            await cloudService.SyncOfflineCacheAsync(string.Empty);
                        }
                        catch { }

                        //Once all the user/customer data have been deleted, then we purge offline sync table
                        await cloudService.PurgeOfflineCacheAsync();

                        // These two flags are read before the clear and written back afterwards,
                        // so they survive the wipe while everything else, including UserId, is
                        // dropped.
                        string shownPromptIOBanner = Preferences.Get("AppIOBannerShowed", "");
                        string shownPromptPortal = Preferences.Get("AppIsPortalShowed", "");

                        // Preferences and keychain are cleared
                        Preferences.Clear();
                        SecureStorage.RemoveAll();

                        Preferences.Set("AppIOBannerShowed", shownPromptIOBanner);
                        Preferences.Set("AppIsPortalShowed", shownPromptPortal);

                        //Just in case we remove the local db file as well.
                        if (System.IO.File.Exists(App.dbPathsync))
                        {
                            // Runs after the purge, so the cache is emptied through the service
                            // before its database file is removed.
                            System.IO.File.Delete(App.dbPathsync);
                        }

                        await PopupNavigation.Instance.RemovePageAsync(loadingPage, true);

                        await DisplayAlert(
                            AppResources.GeneralDisplayAlertTitleInfo,
                            AppResources.PrivacySettingsPageDisplayAccountDeleted,
                            AppResources.GeneralDisplayAlertBtnOK);

                        // Replacing MainPage with a fresh navigation root discards the old stack,
                        // so the deleted session cannot be reached with Back.
                        Application.Current.MainPage = new NavigationPage(new LoginPage());

                    }
                    catch (Exception ex)
                    {
                        // Steps that already succeeded before the failure, such as the online user
                        // deletion, are not undone; the user is only asked to try again.
                        Crashes.TrackError(ex);

                        await PopupNavigation.Instance.RemovePageAsync(loadingPage, true);

                        await DisplayAlert(
                        AppResources.GeneralDisplayAlertTitleError,
                        AppResources.GeneralDisplayErrorTryAgain,
                        AppResources.GeneralDisplayAlertBtnOK);

                    }
                }
                else
                {
                   
                    // Without internet access nothing is deleted or cleared.
                    await DisplayAlert(
                        AppResources.GeneralDisplayAlertTitleNoNetwork,
                        AppResources.GeneralDisplayAlertMessageNoNetwork,
                        AppResources.GeneralDisplayAlertBtnOK);
                   
                }
            }
        }


        void SwOffers_OnChanged(System.Object sender, Xamarin.Forms.ToggledEventArgs e)
        {

            // Each toggle stores its new value and sets the upload flag to true; nothing on this
            // page resets that flag.
            Preferences.Set("PrivacyPersonalisedOffers", e.Value);
            Preferences.Set("PrivacyPreferencesToUpload", true);


        }

        void SwTestSurvey_OnChanged(System.Object sender, Xamarin.Forms.ToggledEventArgs e)
        {

            // Same pattern as the offers switch, writing to its own preference key.
            Preferences.Set("PrivacyTestingAndSurvey", e.Value);
            Preferences.Set("PrivacyPreferencesToUpload", true);

        }

        async void ItemPrivacy_Tapped(System.Object sender, System.EventArgs e)
        {
            // Pushed onto this page's navigation stack, so Back returns here.
            await Navigation.PushAsync(new Views.PrivacyPolicyPage());
        }
    }
}
