/*
 * Registers a new account from the signup form and then moves the app into its main shell. Checks
 * run in a fixed order: email format, required password and first name, a minimum password length,
 * and a lookup of the password in the local nist SQLite table. Only after these pass does it need
 * network access. It then calls the tenant service's UserExists, and if the email is free it calls
 * AddUser. On success it writes the profile to Preferences, logs in through the resolved
 * ICloudService, syncs, downloads news and replaces the main page. The _userTapped flag and the
 * single loading popup are shared across the handlers.
 */
using LorraZo.Abstractions;
using LorraZo.Helpers;
using LorraZo.Models;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Microsoft.WindowsAzure.MobileServices;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Net.Http;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SQLite;
using System.Linq;
using LorraZo.Services;

namespace LorraZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignupPage : ContentPage
    {
        /// <summary>
        /// Created anew on every signup attempt that reaches the network, pointed at
        /// App.ApplicationURLTenant, and used for both the UserExists and AddUser calls.
        /// </summary>
        private MobileServiceClient client { get; set; }
        /// <summary>
        /// Shared guard against repeated taps for signup and both legal-page links. While one
        /// handler holds it, taps on the others return without doing anything.
        /// </summary>
        private bool _userTapped = false;

        /// <summary>
        /// One popup instance is reused for every remote call. It is always removed before it is
        /// pushed again, so the same instance is never shown twice at once.
        /// </summary>
        LoadingPopup loadingPage = new LoadingPopup();

        public SignupPage()
        {
            InitializeComponent();
        }

        private async void BtnSignup_Clicked(object sender, EventArgs e)
        {
            // Checks stop at the first failure and show one alert. The email is trimmed for
            // validation and again when building the user, so surrounding spaces are accepted.
            if (string.IsNullOrWhiteSpace(emailEntry.Text) || !Validator.IsValidEmail(emailEntry.Text.Trim()))
            {
                await this.DisplayAlert(
                    LorraZo.Resources.AppResources.GeneralDisplayAlertTitleAlert,
                    LorraZo.Resources.AppResources.GeneralValidatorEmailNotValid,
                    LorraZo.Resources.AppResources.GeneralDisplayAlertBtnOK
                    );
            }
            else if (string.IsNullOrWhiteSpace(passwordEntry.Text))
            {
                await this.DisplayAlert(
                    LorraZo.Resources.AppResources.GeneralDisplayAlertTitleAlert,
                    LorraZo.Resources.AppResources.GeneralValidatorRequiredPassword,
                    LorraZo.Resources.AppResources.GeneralDisplayAlertBtnOK
                );
            }
            else if (string.IsNullOrWhiteSpace(firstnameEntry.Text))
            {
                await this.DisplayAlert(
                    LorraZo.Resources.AppResources.GeneralDisplayAlertTitleAlert,
                    LorraZo.Resources.AppResources.SignupPageDisplayAlertNameMandatory,
                    LorraZo.Resources.AppResources.GeneralDisplayAlertBtnOK
                );
            }
            else if (passwordEntry.Text.Length <= 6)
            {
                await this.DisplayAlert(
                    LorraZo.Resources.AppResources.GeneralDisplayAlertTitleAlert,
                    LorraZo.Resources.AppResources.SignupPageDisplayAlertPasswordSixChars,
                    LorraZo.Resources.AppResources.GeneralDisplayAlertBtnOK
                );
            }
            else
            {
                using SQLiteConnection dbTableNist = new SQLiteConnection(App.dbNistPath);
                // Creates the table if it is missing, so the query below works on a fresh
                // database. The using declaration keeps the connection open until the end of this
                // else block, which includes the network calls.
                dbTableNist.CreateTable<NistTable>();

                // A parameterised exact match on the untrimmed password. check is bracketed
                // because it is an SQL keyword. Any returned row rejects the password.
                var itemNist = dbTableNist.Query<NistTable>("SELECT id FROM nist where [check] = ?", passwordEntry.Text).ToList();
                if (itemNist.Count >= 1)
                {
                    await this.DisplayAlert(
                       LorraZo.Resources.AppResources.GeneralDisplayAlertTitleAlert,
                       LorraZo.Resources.AppResources.SignupPageDisplayAlertPasswordNotComplex,
                       LorraZo.Resources.AppResources.GeneralDisplayAlertBtnOK
                   );
                }
                else
                {
                    // Connectivity is tested before the tap guard, so offline taps always show the
                    // no-network alert and never set the flag.
                    if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                    {
                        if (_userTapped)
                        {
                            return;
                        }
                        _userTapped = true;

                        var usertoregister = new User()
                        {
                            Email = this.emailEntry.Text.Trim(),
                            Password = this.passwordEntry.Text,
                            Firstname = this.firstnameEntry.Text,
                            Lastname = this.lastnameEntry.Text
                        };

                        // Starts true and is cleared only by the catch around registration. It
                        // decides between opening the shell and showing the retry alert.
                        bool isRegisterAccess = true;
                        // Sent as query parameters of the GET to UserExists.
                        var dict = new Dictionary<string, string>
                  {
                        { "username", usertoregister.Email },
                  };
                        client = new MobileServiceClient(App.ApplicationURLTenant);

                        ResultUserExists userexists = new ResultUserExists();
                        await Navigation.PushPopupAsync(loadingPage, true);

                        try
                        {
                            // A null result means no account uses this email. Any non-null result
                            // means the email is already taken.
                            userexists = await client.InvokeApiAsync<ResultUserExists>("UserExists", HttpMethod.Get, dict);
                        }
                        catch (Exception ex)
                        {
                            // Removing the popup and clearing the flag before the alert lets the
                            // user tap signup again after a transport or server error.
                            Crashes.TrackError(ex);
                            await Navigation.RemovePopupPageAsync(loadingPage, true);
                            _userTapped = false;
                            await this.DisplayAlert(
                                LorraZo.Resources.AppResources.GeneralDisplayAlertTitleError,
                                LorraZo.Resources.AppResources.GeneralDisplayErrorTryAgain,
                                LorraZo.Resources.AppResources.GeneralDisplayAlertBtnOK
                            );
                            return;
                        }

                        // The popup must be off-screen here because the new-user branch pushes the
                        // same instance again.
                        await Navigation.RemovePopupPageAsync(loadingPage, true);

                        if (userexists == null)
                        {
                            try
                            {
                                await Navigation.PushPopupAsync(loadingPage, true);

                                IDictionary<string, string> parameterValues = new Dictionary<string, string>();
                                // Fields the form does not collect are sent as empty strings. The
                                // last name is never validated, so with a null last name fullname
                                // becomes "Ann " (first name plus a trailing space).
                                parameterValues.Add("businessid", "");
                                parameterValues.Add("username", usertoregister.Email);
                                parameterValues.Add("password", usertoregister.Password);
                                parameterValues.Add("provider", "LorraZo");
                                parameterValues.Add("token", "");
                                parameterValues.Add("role", "");
                                parameterValues.Add("firstname", usertoregister.Firstname);
                                parameterValues.Add("lastname", usertoregister.Lastname);
                                parameterValues.Add("fullname", usertoregister.Firstname + " " + usertoregister.Lastname);
                                parameterValues.Add("email", usertoregister.Email);
                                parameterValues.Add("phone", "");
                                parameterValues.Add("address", "");
                                parameterValues.Add("deviceid", "");
                                parameterValues.Add("gender", "");
                                parameterValues.Add("image", "");

                                // POSTs the dictionary as the body and reads back a string, which
                                // is stored as the new user's UserId.
                                var result = await client.InvokeApiAsync<IDictionary<string, string>, string>("AddUser", parameterValues, System.Net.Http.HttpMethod.Post, null);

                                // These preferences are written before login. If a later step
                                // throws, they stay set even though signup is reported as failed.
                                Preferences.Set("UserId", result);
                                Preferences.Set("BusinessId", "");
                                Preferences.Set("Role", "");

                                Preferences.Set("UserProfileEmailLogin", usertoregister.Email);
                                Preferences.Set("UserProfileFirstName", usertoregister.Firstname);
                                Preferences.Set("UserProfileLastName", usertoregister.Lastname);

                                // Logs in with the credentials that were just registered, then
                                // persists the resulting token.
                                var cloudService = ServiceLocator.Instance.Resolve<ICloudService>();
                                await cloudService.LoginAsync(new UserAccount()
                                {
                                    Username = usertoregister.Email,
                                    Password = usertoregister.Password
                                });

                                await cloudService.StoreTokenInSecureStore();

                                // Failures while syncing or downloading news are swallowed, so
                                // signup still counts as successful. The NewsTableToDowload flag
                                // is set true before the download runs.
                                try
                                {
                                    await cloudService.SyncOfflineCacheAsync("");

                                    var functionDownloadWsToDb = new FunctionDownloadWsToDb();
                                    Xamarin.Essentials.Preferences.Set("NewsTableToDowload", true);
                                    await functionDownloadWsToDb.DownloadFromWsNews();
                                }
                                catch
                                {
                                }

                                // UserId is read back from Preferences, so it matches the value
                                // returned by AddUser.
                                var properties = new Dictionary<string, string>
                                 {
                                     { "UserId",   Xamarin.Essentials.Preferences.Get("UserId","") }
                                 };
                                Analytics.TrackEvent("UserSignup", properties);

                            }
                            catch (Exception ex)
                            {
                                // Any exception from AddUser through the analytics call lands
                                // here, including login or token storage failures.
                                isRegisterAccess = false;
                                Crashes.TrackError(ex);
                            }
                            finally
                            {
                                // Runs on both outcomes, so the popup is always dismissed before
                                // the shell is shown or the error alert appears.
                                await Navigation.RemovePopupPageAsync(loadingPage, true);
                            }
                            if (isRegisterAccess)
                            {
                                // Replacing MainPage discards the current navigation stack,
                                // including this modal page.
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    Application.Current.MainPage = new AppShell();
                                });
                            }
                            else
                            {
                                await this.DisplayAlert(
                                    LorraZo.Resources.AppResources.GeneralDisplayAlertTitleError,
                                    LorraZo.Resources.AppResources.GeneralDisplayErrorTryAgain,
                                    LorraZo.Resources.AppResources.GeneralDisplayAlertBtnOK
                                );
                            }

                        }
                        else
                        {
                            // Exact, case-sensitive match. Accounts with any other provider value
                            // get the generic email-taken message.
                            if (userexists.Provider == "facebook")
                            {
                                await this.DisplayAlert(
                                    LorraZo.Resources.AppResources.GeneralDisplayAlertTitleError,
                                    LorraZo.Resources.AppResources.GeneralErrorUserEmailTakenFacebook,
                                    LorraZo.Resources.AppResources.GeneralDisplayAlertBtnOK
                                );

                            }
                            else
                            {
                                await this.DisplayAlert(
                                    LorraZo.Resources.AppResources.GeneralDisplayAlertTitleError,
                                    LorraZo.Resources.AppResources.GeneralErrorUserEmailTaken,
                                    LorraZo.Resources.AppResources.GeneralDisplayAlertBtnOK
                                );

                            }
                        }
                        // Reached after every outcome past the UserExists call, so a later tap can
                        // retry. The earlier error path clears the flag itself before returning.
                        _userTapped = false;
                    }
                    else
                    {
                        await this.DisplayAlert(
                          LorraZo.Resources.AppResources.GeneralDisplayAlertTitleNoNetwork,
                          LorraZo.Resources.AppResources.GeneralDisplayAlertMessageNoNetwork,
                          LorraZo.Resources.AppResources.GeneralDisplayAlertBtnOK
                          );
                    }
                }
            }
        }

        /// <summary>
        /// Assumes this page was shown modally. It pops the top modal page.
        /// </summary>
        private async void BtnClose_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }

        /// <summary>
        /// Shape that the UserExists response is deserialised into. Only Provider is read here, to
        /// pick the email-taken message.
        /// </summary>
        public class ResultUserExists
        {
            public string UserId { get; set; }
            public string BusinessId { get; set; }
            public string Role { get; set; }
            public string FirstName { get; set; }
            public string LastName { get; set; }
            public string Image { get; set; }
            public string Provider { get; set; }
        }


        /// <summary>
        /// Toggles password masking. The label is tinted with the app's primary colour while the
        /// password is visible and grey while it is hidden.
        /// </summary>
        void ShowPass(System.Object sender, System.EventArgs e)
        {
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

        /// <summary>
        /// The flag is cleared once the push completes, not when the privacy page closes. Signup is
        /// blocked only while the page is being pushed.
        /// </summary>
        private async void TapGestureRecognizerPrivacy_Tapped(object sender, EventArgs e)
        {
            if (_userTapped)
            {
                return;
            }
            _userTapped = true;

            await Navigation.PushModalAsync(new NavigationPage(new PrivacyPolicyPage()));

            _userTapped = false;
        }
        /// <summary>
        /// Same guard pattern as the privacy link, for the terms of service page.
        /// </summary>
        private async void TapGestureRecognizerTerms_Tapped(object sender, EventArgs e)
        {
            if (_userTapped)
            {
                return;
            }
            _userTapped = true;

            await Navigation.PushModalAsync(new NavigationPage(new TermsOfServicePage()));

            _userTapped = false;
        }
    }
}
