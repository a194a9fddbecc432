/*
 * Lets a user set a new password with a one-time code passed into the page, checking it locally
 * before sending it to the tenant's server. The change button trims and validates the entry and
 * rejects any value listed in the local nist table. Only when the device has internet access does
 * it post the password and code to the ChangePassword API, showing a loading popup meanwhile. A
 * true reply confirms and closes the modal page, while a false reply or any exception shows a
 * retry error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorraZo.Extensions;
using LorraZo.Models;
using Microsoft.WindowsAzure.MobileServices;
using Rg.Plugins.Popup.Extensions;
using SQLite;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LorraZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ResetPasswordPage : ContentPage
    {
        /// <summary>
        /// Set by the constructor and sent unchanged as the otp value; nothing else on the page
        /// alters it.
        /// </summary>
        private string Otp;
        private MobileServiceClient client { get; set; }

        public ResetPasswordPage(string keypass)
        {
            InitializeComponent();
            this.Otp = keypass;
        }

        /// <summary>
        /// A single popup instance, pushed before the server call and removed by that same
        /// reference afterwards.
        /// </summary>
        private LoadingPopup loadingPage = new LoadingPopup();

        private async void BtnChange_Clicked(object sender, EventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(passwordEntry.Text))
            {
                // Writing the trimmed text back means the length check, the lookup and the request
                // all use the value without outer spaces, and the field shows it.
                passwordEntry.Text = passwordEntry.Text.Trim();
            }
            if (string.IsNullOrWhiteSpace(passwordEntry.Text))
            {
                await DisplayAlert(LorraZo.Resources.AppResources.GeneralDisplayAlertTitleAlert, LorraZo.Resources.AppResources.GeneralValidatorRequiredPassword, LorraZo.Resources.AppResources.GeneralDisplayAlertBtnOK);
            }
            else if (passwordEntry.Text.Length <= 6)
            {
                // Reached for six or fewer characters, so seven is the shortest length accepted:
                // "abcdef" lands here while "abcdefg" moves on.
                await DisplayAlert(LorraZo.Resources.AppResources.GeneralDisplayAlertTitleAlert, LorraZo.Resources.AppResources.SignupPageDisplayAlertPasswordSixChars, LorraZo.Resources.AppResources.GeneralDisplayAlertBtnOK);
            }
            else
            {
                using SQLiteConnection conn = new SQLiteConnection(App.dbNistPath, true);
                // Creates the table if it is absent, so the query below does not fail on a fresh
                // database file.
                conn.CreateTable<NistTable>();
                var result = conn.Query<NistTable>("SELECT id FROM nist where [check] = ?", passwordEntry.Text).ToList();

                // Any row whose check column equals the password blocks it, and the return skips
                // the network step entirely.
                if (result.Count >= 1)
                {
                    await DisplayAlert(LorraZo.Resources.AppResources.GeneralDisplayAlertTitleAlert, LorraZo.Resources.AppResources.SignupPageDisplayAlertPasswordNotComplex, LorraZo.Resources.AppResources.GeneralDisplayAlertBtnOK);
                    return;
                }
                // Offline devices get the no-network alert and nothing is sent.
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {

                    IDictionary<string, string> dict = new Dictionary<string, string>();

                    dict.Add("password", passwordEntry.Text);
                    dict.Add("otp", Otp);

                    client = new MobileServiceClient(App.ApplicationURLTenant);


                    await Navigation.PushPopupAsync(loadingPage);

                    // Starts false so that a thrown call is handled the same way as a refusal from
                    // the server.
                    bool response = false;
                    try
                    {
                        // The password and the code travel in the request's body, not in its address.
                        response = await client.InvokeApiAsync<IDictionary<string, string>, bool>("ChangePassword", dict, System.Net.Http.HttpMethod.Post, null);
                    }
                    catch (Exception ex)
                    {
                        // The exception is only reported; the user sees the generic error below.
                        Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                    }

                    // Runs after the try and catch, so the popup is removed whether the call
                    // succeeded or failed.
                    await Navigation.RemovePopupPageAsync(loadingPage);

                    if (response)
                    {
                        await DisplayAlert(LorraZo.Resources.AppResources.GeneralDisplayAlertTitleInfo, LorraZo.Resources.AppResources.ResetPasswordPageDisplayPasswordUpdated, LorraZo.Resources.AppResources.GeneralDisplayAlertBtnOK);
                        // Closes this modal page only after the user dismisses the confirmation.
                        await Navigation.PopModalAsync();
                    }
                    else
                    {
                        await DisplayAlert(LorraZo.Resources.AppResources.GeneralDisplayAlertTitleError, LorraZo.Resources.AppResources.GeneralDisplayErrorTryAgain, LorraZo.Resources.AppResources.GeneralDisplayAlertBtnOK);
                    }
                }
                else
                {
                    await DisplayAlert(LorraZo.Resources.AppResources.GeneralDisplayAlertTitleNoNetwork, LorraZo.Resources.AppResources.GeneralDisplayAlertMessageNoNetwork, LorraZo.Resources.AppResources.GeneralDisplayAlertBtnOK);
                }
            }
        }

        private async void BtnClose_Clicked(object sender, EventArgs e)
        {
            // Leaves the page without sending anything.
            await Navigation.PopModalAsync();
        }

        private void ShowPass(object sender, EventArgs e)
        {
            // Each tap flips masking; the label takes the app's primary colour while the text is
            // visible and turns gray while it is hidden.
            if (passwordEntry.IsPassword)
            {
                passwordEntry.IsPassword = false;
                lblShowPass.TextColor = Color.FromHex(App.PrimaryColor);
            }
            else
            {
                passwordEntry.IsPassword = true;
                lblShowPass.TextColor = Color.Gray;

            }
        }
    }
}
