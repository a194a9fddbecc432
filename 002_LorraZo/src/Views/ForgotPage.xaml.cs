/*
 * Lets a user ask for a password reset by email. Tapping reset checks the entered address and
 * network access, then calls the tenant backend's UserExists API to look the user up. Only
 * accounts whose Provider is exactly "LorraZo" get a second call, ResetPasswordMessage, which
 * sends the reset email. A loading popup covers only the lookup, and every exit path removes it.
 * Errors go to crash tracking and show a generic try-again alert, and the modal page closes only
 * after a reset message was sent.
 */
using LorraZo.Helpers;
using LorraZo.Resources;
using System;
using System.Collections.Generic;
using System.Net.Http;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Microsoft.WindowsAzure.MobileServices;
using Microsoft.AppCenter.Crashes;
using Rg.Plugins.Popup.Extensions;
using System.Net;

namespace LorraZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ForgotPage : ContentPage
    {
        /// <summary>
        /// Holds the UserExists response; of its fields, only Provider is read on this page.
        /// </summary>
        public class ResultUserExists
        {
            public String UserId { get; set; }
            public String BusinessId { get; set; }
            public String Role { get; set; }
            public String FirstName { get; set; }
            public String LastName { get; set; }
            public String Image { get; set; }
            public String Provider { get; set; }
        }
        /// <summary>
        /// Built anew on each reset tap against App.ApplicationURLTenant, then reused for the
        /// reset-message call.
        /// </summary>
        MobileServiceClient client { get; set; }
        public ForgotPage()
        {
            InitializeComponent();
        }

        async void BtnClose_Clicked(System.Object sender, System.EventArgs e)
        {
            await Navigation.PopModalAsync();
        }
        async void BtnReset_Clicked(System.Object sender, System.EventArgs e)
        {
            if (String.IsNullOrWhiteSpace(emailEntry.Text) || !Validator.IsValidEmail(emailEntry.Text.Trim()))
            {
                await DisplayAlert(AppResources.GeneralDisplayAlertTitleAlert, AppResources.GeneralValidatorEmailNotValid, AppResources.GeneralDisplayAlertBtnOK);
            }
            else
            {
                // Only full Internet access passes; any other NetworkAccess value shows the
                // no-network alert and sends nothing.
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    //Loading
                    var loadingPage = new LoadingPopup();
                    IDictionary<String, String> dict = new Dictionary<String, String>();
                    dict.Add("username", emailEntry.Text.Trim());
                    client = new MobileServiceClient(App.ApplicationURLTenant);
                    ResultUserExists userexists = new ResultUserExists();
                    // The popup is shown just before the lookup, so every path after it must
                    // remove it.
                    await Navigation.PushPopupAsync(loadingPage);
                    try
                    {
                        userexists = await client.InvokeApiAsync<ResultUserExists>("UserExists", HttpMethod.Get, dict);
                    }
                    catch (Exception ex)
                    {
                        // The popup is removed before the alert, and the return keeps a failed
                        // lookup from being reported as an unknown user.
                        Crashes.TrackError(ex);
                        await Navigation.RemovePopupPageAsync(loadingPage);
                        await DisplayAlert(AppResources.GeneralDisplayAlertTitleError, AppResources.GeneralDisplayErrorTryAgain, AppResources.GeneralDisplayAlertBtnOK);
                        return;
                    }
                    await Navigation.RemovePopupPageAsync(loadingPage);

                    // A null response is treated as no such user and leads to the not-found alert.
                    if (userexists != null)
                    {
                        // The comparison is exact and case-sensitive. Any other provider, such as
                        // a social login, gets the GeneralErrorUserIsSocial alert and no email.
                        if (userexists.Provider == "LorraZo")
                        {
                            //The one-time code is made by the server and goes only into the email
                            IDictionary<String, String> dictOTP = new Dictionary<String, String>();
                            dictOTP.Add("email", emailEntry.Text.Trim());
                            dictOTP.Add("title", AppResources.ForgotPageSubjectMessageReset);
                            dictOTP.Add("message", AppResources.ForgotPageBodyMessageReset);
                            // sent stays false when the call throws, so an exception and a false
                            // reply both end in the same try-again alert, and the page stays open.
                            // No loading popup is shown during this call.
                            bool sent = false;
                            try
                            {
                                sent = await client.InvokeApiAsync<Boolean>("ResetPasswordMessage", HttpMethod.Get, dictOTP);
                            }
                            catch (Exception ex)
                            {
                                Crashes.TrackError(ex);
                            }
                            if (!sent)
                            {
                                await DisplayAlert(AppResources.GeneralDisplayAlertTitleError, AppResources.GeneralDisplayErrorTryAgain, AppResources.GeneralDisplayAlertBtnOK);
                                return;
                            }
                            await DisplayAlert(AppResources.GeneralDisplayAlertTitleInfo, AppResources.LoginSettingsPageDisplayInfoPasswordReset, AppResources.GeneralDisplayAlertBtnOK);

                            // The modal closes only after the user has dismissed the confirmation
                            // alert.
                            await Navigation.PopModalAsync();
                        }
                        else
                        {
                            await DisplayAlert(AppResources.GeneralDisplayAlertTitleError, AppResources.GeneralErrorUserIsSocial, AppResources.GeneralDisplayAlertBtnOK);
                        }
                    }
                    else
                    {
                        await DisplayAlert(AppResources.GeneralDisplayAlertTitleError, AppResources.GeneralErrorUserNotFound, AppResources.GeneralDisplayAlertBtnOK);
                    }
                }
                else
                {
                    await DisplayAlert(AppResources.GeneralDisplayAlertTitleNoNetwork, AppResources.GeneralDisplayAlertMessageNoNetwork, AppResources.GeneralDisplayAlertBtnOK);
                }
            }

        }
    }
}
