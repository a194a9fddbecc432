/*
 * Shows the business record found under the stored BusinessId and locks its fields read-only. On
 * save it upserts that record, links the current user to it with the Business role and stores the
 * id and role in preferences. Each appearance reruns Refresh, which also resets the App-wide flags
 * for whether any calendar or service exists. After saving, the save handler reads those flags to
 * choose between opening calendar setup, opening the services list or closing the modal. If no
 * business is found, the page alerts and pops itself.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LorraZo.Abstractions;
using LorraZo.Extensions;
using LorraZo.Helpers;
using LorraZo.Models;
using LorraZo.Resources;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Rg.Plugins.Popup.Extensions;


namespace LorraZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BusinessProfilePage : ContentPage
    {
        public Business business { get; set; }
        /// <summary>
        /// One popup instance is reused on every save; it is pushed just before the offline sync
        /// and removed right after it.
        /// </summary>
        private LoadingPopup loadingPage = new LoadingPopup();
        ICloudService cloudService;
        private DateTime LastPurchaseDate;
        private DateTime LastRegisterDate;
        private int LastFreeUsageDays;
        /// <summary>
        /// Holds IsDisabled as it was at the last Refresh. The save handler's finally block reads
        /// it to decide whether to log the registration event.
        /// </summary>
        private bool LastDisabledState;
        private bool _userTapped;

        public BusinessProfilePage()
        {
            InitializeComponent();
            cloudService = ServiceLocator.Instance.Resolve<ICloudService>();
            lblInfoPortal.IsVisible = true;
        }

        private async Task Refresh()
        {
            // With no stored BusinessId the empty string is passed as the id. A null result from
            // the read goes to the else branch.
            business = await (await cloudService.GetTableAsync<Business>()).ReadItemAsync(Preferences.Get("BusinessId", ""));

            if (business != null)
            {
                LastPurchaseDate = business.PurchaseLastValidCheck;
                LastRegisterDate = business.RegisterDate;
                LastFreeUsageDays = business.FreeUseDays;
                LastDisabledState = business.IsDisabled;

                entryBusinessName.Text = business.Businessname;
                entryAddress.Text = business.Address;
                entryPhone.Text = business.Phone;
                entryEmail.Text = business.Email;
                // Both counts are taken on each appearance, so the flags the save handler checks
                // reflect the tables as of the latest Refresh.
                App.HasCalendar = (await (await cloudService.GetTableAsync<Calendar>()).ReadAllItemsAsync()).Count > 0;
                App.HasService = (await (await cloudService.GetTableAsync<Service>()).ReadAllItemsAsync()).Count > 0;
                // Entries only display the loaded values here, and the save button is relabelled
                // with the close text.
                entryBusinessName.IsEnabled = false;
                entryAddress.IsEnabled = false;
                entryPhone.IsEnabled = false;
                entryEmail.IsEnabled = false;
                BtnSave.Text = AppResources.GeneralActionClose;
            }
            else
            {
                // The alert is awaited first, so the page closes only after the user dismisses it.
                await DisplayAlert(AppResources.GeneralDisplayAlertTitleAlert, AppResources.GeneralDisplayAlertBusinessPortalToEnable, AppResources.GeneralDisplayAlertBtnOK);
                await Navigation.PopModalAsync();
            }
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await Refresh();
        }

        private async void BtnClose_Clicked(object sender, System.EventArgs e)
        {
            await Navigation.PopModalAsync();
        }

        private void CellBusinessName_Tapped(System.Object sender, System.EventArgs e)
        {
            entryBusinessName.Focus();
        }

        private void CellAddress_Tapped(System.Object sender, System.EventArgs e)
        {
            entryAddress.Focus();
        }

        private void CellPhone_Tapped(System.Object sender, System.EventArgs e)
        {
            entryPhone.Focus();
        }

        private void CellEmail_Tapped(System.Object sender, System.EventArgs e)
        {
            entryEmail.Focus();
        }

        private async void BusinessCalendar_Tapped(object sender, EventArgs e)
        {
            // The empty string is the default when no BusinessId is stored. In that case the user
            // is asked to save first and no page is opened.
            if (Preferences.Get("BusinessId", "") == "")
            {
                await DisplayAlert(AppResources.GeneralDisplayAlertTitleAlert, AppResources.GeneralDisplayAlertMessageSaveBeforeProceeding, AppResources.GeneralDisplayAlertBtnOK);
                return;
            }

            // Ignores a repeat tap while the push below is still being awaited. The finally block
            // clears the flag even if the push throws, so the cell cannot stay locked.
            if (_userTapped)
            {
                return;
            }
            _userTapped = true;
            try
            {
                await Navigation.PushModalAsync(new NavigationPage(new CalendarListPage()));
            }
            catch (Exception exception)
            {
                Crashes.TrackError(exception);
            }
            finally
            {
                _userTapped = false;
            }

        }

        private async void BtnSave_Clicked(System.Object sender, System.EventArgs e)
        {
            try 
            {
                // The upsert result replaces business, so the Id used for the user link,
                // preferences and business code comes from the stored record.
                business = await (await cloudService.GetTableAsync<Business>()).UpsertItemAsync(business);
                // If either user call throws, the outer catch runs after the business was already
                // upserted, and the preferences and App flags below stay unchanged.
                var user = await (await cloudService.GetTableAsync<User>()).ReadItemOnlineAsync(Preferences.Get("UserId", ""));
                user.BusinessId = business.Id;
                user.Role = RoleType.Business;
                await (await cloudService.GetTableAsync<User>()).UpdateItemOnlineAsync(user);
                Preferences.Set("BusinessId", business.Id);
                Preferences.Set("Role", RoleType.Business);
                App.IsBusinessRole = true;
                // Takes the first six characters of the id; for an id of "a1b2c3d4e5" the code is
                // "a1b2c3". An id shorter than six characters throws here, and the outer catch
                // handles it.
                App.BusinessCode = business.Id.Substring(0, 6);
                await Navigation.PushPopupAsync(loadingPage);
                try 
                {       
                    await cloudService.SyncOfflineCacheAsync();
                } 
                catch
                {
                    //Empty catch is normal here, The app still functions without this part
                }
                await Navigation.RemovePopupPageAsync(loadingPage);
            }
            catch (Exception ex)
            {
                // business is still null when Save is tapped before the business has loaded.
                Crashes.TrackError(ex, new Dictionary<string, string> { { "BusinessId", business?.Id ?? "" }, { "Event", "BusinessProfilePage" }, { "Sub-event", "BtnSave_Clicked" } });
                await DisplayAlert(AppResources.GeneralDisplayAlertTitleError, AppResources.GeneralDisplayErrorTryAgain, AppResources.GeneralDisplayAlertBtnOK);
            }
            finally
            {
                _userTapped = false;
                // The finally block runs whether or not the save succeeded, so the event check and
                // the navigation below follow a failed save too. The event is logged when the
                // business was disabled at its last load.
                if (LastDisabledState)
                {
                    Analytics.TrackEvent("BusinessRegistration", new Dictionary<string, string> { { "UserId", Preferences.Get("UserId", "") }, { "BusinessId", Preferences.Get("BusinessId", "") } });
                }

                // Setup order is calendars first, then services, each opened over this page; only
                // when both exist does the modal pop close the flow.
                if (!App.HasCalendar)
                {
                    await DisplayAlert(AppResources.GeneralDisplayAlertTitleInfo, AppResources.BusinessProfilePageInfoCalendarAndService, AppResources.GeneralDisplayAlertBtnOK);
                    await Navigation.PushModalAsync(new NavigationPage(new CalendarListPage()));
                }
                else
                {
                    if (!App.HasService)
                    {
                        await DisplayAlert(AppResources.GeneralDisplayAlertTitleInfo, AppResources.GeneralDisplayInfoMessageFillInServices, AppResources.GeneralDisplayAlertBtnOK);
                        // This page is pushed onto the current navigation stack instead of being
                        // opened as a new modal.
                        await Navigation.PushAsync(new ServicesListPage());
                    }
                    else
                    {
                        await Navigation.PopModalAsync();
                    }
                }
            }
        }

        private async void BtnHelpRes_Clicked(System.Object sender, System.EventArgs e)
        {
            // Only shows the help text in an alert; no state or navigation changes.
            await DisplayAlert(AppResources.GeneralDisplayAlertTitleInfo, AppResources.BusinessProfilePageHelpResources, AppResources.GeneralDisplayAlertBtnOK);
        }
    }
}
