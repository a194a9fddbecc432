/*
 * Signs the user in by email and password, Apple, Google or Facebook. Every path follows the same
 * chain: look the user up with the tenant's UserExists API, create the account with AddUser when a
 * social user is new, copy the profile into Preferences, log in through the resolved
 * ICloudService, store the token, sync the offline cache, download news, and finally replace
 * Application.Current.MainPage with AppShell. The one loadingPage popup is pushed and removed
 * around each remote call, and the client field is rebuilt for every attempt. The _userTapped flag
 * is shared by the email login and the four navigation taps, so any one of them in progress blocks
 * the others. Failures are reported through Crashes.TrackError with Event and Sub-event
 * properties, plus an alert.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorraZo.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Microsoft.WindowsAzure.MobileServices;
using System.Windows.Input;
using LorraZo.Resources;
using LorraZo.Helpers;
using LorraZo.Models;

using Xamarin.Essentials;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Extensions;

namespace LorraZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        /// <summary>
        /// Starts with an empty delegate, so raising the event never needs a null check.
        /// </summary>
        public event EventHandler OnSignIn = delegate { };
        /// <summary>
        /// Used only by the Google and Facebook paths, to download the profile image when no local
        /// image is set.
        /// </summary>
        ApiServices aps = new ApiServices();
        /// <summary>
        /// One popup instance is shared by every login path. Each push is paired with a removal, so
        /// a path has to remove it before it pushes it again.
        /// </summary>
        LoadingPopup loadingPage = new LoadingPopup();
        /// <summary>
        /// Runs DownloadFromWsNews after a successful cloud login, as the last step before
        /// navigation.
        /// </summary>
        FunctionDownloadWsToDb funcDownloadWsToDb = new FunctionDownloadWsToDb();

        /// <summary>
        /// Set back to true at the start of each Apple attempt and set to false on failure. It
        /// decides whether the page moves on to AppShell or shows an error.
        /// </summary>
        private bool isAppleAccess = true;
        /// <summary>
        /// Set to true again for each Google attempt and cleared when the cloud login throws. It
        /// chooses between navigation and the retry alert.
        /// </summary>
        private bool isGoogleAccess = true;

        /// <summary>
        /// Captured once, when the page is constructed, from the plugin's current instance. Every
        /// Google attempt reuses it, including its OnLogin event.
        /// </summary>
        private Plugin.GoogleClient.IGoogleClientManager _googleService = Plugin.GoogleClient.CrossGoogleClient.Current;

        /// <summary>
        /// Same role as isAppleAccess, for the Facebook path.
        /// </summary>
        private bool isFacebookAccess = true;

        public LoginPage()
        {
            // Must run before any named control (btnLoginApple, emailEntry, btnSkip) is touched,
            // because those fields are only set by the XAML load.
            InitializeComponent();

            DependencyService.Get<LorraZo.Extensions.IStatusBar>().ShowStatusBar();
            NavigationPage.SetHasNavigationBar(this, false);

            // Marks the app as on its first start whenever the login page is built.
            App.FirstStart = true;

            // Resolved before the next line, because IsAppleSignInAvailable reads this field.
            // While it is still null the property yields false and the Apple button stays hidden.
            appleSignInService = DependencyService.Get<IAppleSignInService>();
            // The Apple button shows only on iOS, and only when the platform service reports
            // sign-in as available.
            btnLoginApple.IsVisible = IsAppleSignInAvailable && Device.RuntimePlatform == Device.iOS;

            emailEntry.Text = "";
           
            btnLoginFacebook.FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Button));

            // The skip button is offered only in demo builds.
            btnSkip.IsVisible = App.IsDemo;
        }

        protected async override void OnAppearing()
        {

            // OnAppearing fires again whenever a modal pushed from here closes. This guard makes
            // the portal check run only once, so ChoosePortalPage is not pushed again after it is
            // dismissed.
            if (_pageLoaded) return;
            _pageLoaded = true;

            // In demo mode with no "CIpa" preference stored, the portal chooser is shown first. A
            // demo that already has one shows the tenant image instead. Outside demo mode neither
            // applies and only the height is set.
            if (App.IsDemo && Preferences.Get("CIpa", "") == "")
            {
                await Navigation.PushModalAsync(new ChoosePortalPage());
            }
            else if (App.IsDemo)
            {
                imgLogo.Source = App.ImageTenant;
               
            }
            imgLogo.HeightRequest = 100;
        }

        private async void BtnLogin_Clicked(object sender, EventArgs e)
        {

            // Checks run in a fixed order: a blank or malformed email first, then a blank
            // password, then the network. Each failure shows its own alert and leaves before
            // _userTapped is touched.
            if (string.IsNullOrWhiteSpace(emailEntry.Text) || !Validator.IsValidEmail(emailEntry.Text.Trim()))
            {
                await DisplayAlert(AppResources.GeneralDisplayAlertTitleAlert, AppResources.GeneralValidatorEmailNotValid, AppResources.GeneralDisplayAlertBtnOK); return;
            }
            else if (string.IsNullOrWhiteSpace(passwordEntry.Text))
            {
                await DisplayAlert(AppResources.GeneralDisplayAlertTitleAlert, AppResources.GeneralValidatorRequiredPassword, AppResources.GeneralDisplayAlertBtnOK); return;
            }
            else
            {

                if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    await DisplayAlert(AppResources.GeneralDisplayAlertTitleNoNetwork, AppResources.GeneralDisplayAlertMessageNoNetwork, AppResources.GeneralDisplayAlertBtnOK); return;
                }

                // The flag is set only after validation, so a failed validation never blocks later
                // taps. It prevents a double tap from starting two logins at once.
                if (_userTapped)
                    return;
                _userTapped = true;

                // The popup stays up through the lookup, login, sync and news download. It is
                // removed either before navigation or in the catch.
                await Navigation.PushPopupAsync(loadingPage, true);

                try
                {
                    //LOGIN
                    IDictionary<string, string> dict = new Dictionary<string, string>();
                    dict.Add("username", emailEntry.Text.Trim());

                    // A new client is built against the tenant URL for each attempt and stored in
                    // the shared client field.
                    client = new MobileServiceClient(App.ApplicationURLTenant);
                    var userexists = new ResultUserExists();
                    // UserExists is a GET with the trimmed email as its username parameter. If it
                    // returns null, reading its properties below throws. The catch then treats
                    // that as a failed login.
                    userexists = await client.InvokeApiAsync<ResultUserExists>("UserExists", System.Net.Http.HttpMethod.Get, dict);
                    // UserId, BusinessId, Role, the login email and the image URI are always
                    // overwritten from the server result.
                    Preferences.Set("UserId", userexists.UserId);
                    Preferences.Set("BusinessId", userexists.BusinessId);
                    Preferences.Set("Role", userexists.Role);
                    Preferences.Set("UserProfileEmailLogin", emailEntry.Text.Trim());
                    Preferences.Set("UserProfileImgUri", userexists.Image);

                    // When UserProfilePreferencesToUpload is true, the locally held name, fiscal
                    // code, MemberId and MobileKey are kept and not replaced by the server values.
                    if (!Preferences.Get("UserProfilePreferencesToUpload", false))
                    {
                        Preferences.Set("UserProfileFirstName", userexists.FirstName);
                        Preferences.Set("UserProfileLastName", userexists.LastName);
                        Preferences.Set("UserProfileFiscalCode", userexists.FiscalCode);
                        Preferences.Set("MemberId", userexists.MemberId);
                        Preferences.Set("MobileKey", userexists.MobileKey);
                    }

                    var cloudService = ServiceLocator.Instance.Resolve<Abstractions.ICloudService>();
                    // Logs into the cloud service with the trimmed email and the password exactly
                    // as typed, so surrounding spaces in the password are kept.
                    MobileServiceUser guser = await cloudService.LoginAsync(new Models.UserAccount
                    {
                        Username = emailEntry.Text.Trim(),
                        Password = passwordEntry.Text
                    });

                    // Runs only after LoginAsync has returned, so the token stored is the one from
                    // this login.
                    await cloudService.StoreTokenInSecureStore();

                    //Sync OffCache Tables
                    await cloudService.SyncOfflineCacheAsync("");

                    //Download Data From WS
                    await funcDownloadWsToDb.DownloadFromWsNews();

                    // The popup is removed before MainPage is swapped, so it does not stay on top
                    // of the shell.
                    await Navigation.RemovePopupPageAsync(loadingPage, true);

                    // MainPage is replaced on the main thread. After this the login page is no
                    // longer the root.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Application.Current.MainPage = new AppShell();
                    });
                }
                catch (Exception ex)
                {
                    // The popup is always on the stack when this catch runs, because it was pushed
                    // before the try.
                    await Navigation.RemovePopupPageAsync(loadingPage, true);

                    // Only the password is cleared, so the user can retry without retyping the
                    // email.
                    passwordEntry.Text = string.Empty;
                    await DisplayAlert(AppResources.GeneralDisplayAlertTitleError, AppResources.LoginPageDisplayAlertLoginErrorFailed, AppResources.GeneralDisplayAlertBtnOK);

                    var properties = new Dictionary<string, string> {
                        { "Event", "LoginPage" },
                        { "Sub-event", "BtnLogin" }
                            };
                    Crashes.TrackError(ex, properties);
                }

                // Reached after both success and failure because the catch does not rethrow. That
                // releases the guard for the next tap.
                _userTapped = false;
            }
        }

        /// <summary>
        /// Set once by OnAppearing and never cleared, so the portal check runs only on the first
        /// appearance.
        /// </summary>
        bool _pageLoaded;
        /// <summary>
        /// Shared by BtnLogin_Clicked and the privacy, terms, signup and forgot taps. While any of
        /// them is running, the others return at once.
        /// </summary>
        bool _userTapped;

        /// <summary>
        /// Reassigned by each login handler before its UserExists call. Nothing here reads it
        /// across attempts.
        /// </summary>
        MobileServiceClient client;

        IAppleSignInService appleSignInService;

        /// <summary>
        /// False when the dependency service gave no implementation, so a missing service just
        /// hides the Apple button.
        /// </summary>
        public bool IsAppleSignInAvailable => appleSignInService?.IsAvailable ?? false;

        public ICommand SignInWithAppleCommand { get; set; }

        private async void btnLoginApple_Clicked(object sender, EventArgs e)
        {
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                await DisplayAlert(AppResources.GeneralDisplayAlertTitleNoNetwork, AppResources.GeneralDisplayAlertMessageNoNetwork, AppResources.GeneralDisplayAlertBtnOK); return;
            }

            // Reset for this attempt. A previous failure must not carry over into this one's
            // navigation decision.
            isAppleAccess = true;
            bool AppleIDToDeleteMessage = false;

            // A null account ends the attempt silently, with no alert and no popup to remove.
            var account = await appleSignInService.SignInAsync();

            if (account == null)
                return;

            // Only an Authorized credential continues. Revoked and NotFound fall to the break at
            // the end without any message.
            var state = await appleSignInService.GetCredentialStateAsync(account.UserId);
            switch (state)
            {
                case LorraZo.Models.AppleSignInCredentialState.Authorized:
                    if (account != null)
                    {
                        IDictionary<string, string> dict = new Dictionary<string, string>();
                        // Apple users are looked up by their Apple UserId, not by email.
                        dict.Add("username", account.UserId);

                        client = new MobileServiceClient(App.ApplicationURLTenant);
                        ResultUserExists userexists = new ResultUserExists();

                        // Pushed only around the lookup. Both the catch and the line after the try
                        // remove it again.
                        await Navigation.PushPopupAsync(loadingPage, true);
                        try
                        {
                            userexists = await client.InvokeApiAsync<ResultUserExists>("UserExists", System.Net.Http.HttpMethod.Get, dict);
                        }
                        catch (Exception awe)
                        {
                            Crashes.TrackError(awe, new Dictionary<string, string> { { "Event", "LoginPage" }, { "Sub-event", "BtnLoginApple" } });
                            await Navigation.RemovePopupPageAsync(loadingPage, true);
                            await DisplayAlert(AppResources.GeneralDisplayAlertTitleError, AppResources.GeneralDisplayErrorTryAgain, AppResources.GeneralDisplayAlertBtnOK);
                            return;
                        }
                        await Navigation.RemovePopupPageAsync(loadingPage, true);


                        // A null result means no account exists. One is created only when Apple
                        // supplied an email. Without an email, isAppleAccess becomes false and the
                        // Apple ID message is chosen for the end.
                        if (userexists == null)
                        {
                            if (account.Email != null)
                            {
                                IDictionary<string, string> dictapple = new Dictionary<string, string>();
                                dictapple.Add("businessid", "");
                                dictapple.Add("username", account.UserId);
                                // The password is a random GUID with its hyphens stripped, which
                                // is 32 hex characters. It is never stored. Later logins for this
                                // account use the UserId as the password instead.
                                dictapple.Add("password", Guid.NewGuid().ToString().Replace("-", ""));
                                dictapple.Add("provider", "apple");
                                dictapple.Add("token", account.Token);
                                dictapple.Add("role", "");
                                dictapple.Add("firstname", account.Firstname != null ? account.Firstname : "");
                                dictapple.Add("lastname", account.Lastname != null ? account.Lastname : "");
                                // Plain concatenation turns a null name into an empty string. With
                                // both names null the value is " ", a single space.
                                dictapple.Add("fullname", (account.Firstname + " " + account.Lastname));
                                dictapple.Add("email", account.Email);
                                dictapple.Add("phone", "");
                                dictapple.Add("address", "");
                                dictapple.Add("deviceid", "");
                                dictapple.Add("gender", "");
                                dictapple.Add("image", "");

                                string userapple;
                                try
                                {
                                    // AddUser is a POST whose string reply is stored as the new
                                    // UserId. If it fails, the attempt ends here with a retry
                                    // alert. No popup is shown during this call, so none needs
                                    // removing.
                                    userapple = await client.InvokeApiAsync<IDictionary<string, string>, string>("AddUser", dictapple, System.Net.Http.HttpMethod.Post, null);
                                }
                                catch (Exception awe)
                                {
                                    Crashes.TrackError(awe, new Dictionary<string, string> { { "Event", "LoginPage" }, { "Sub-event", "BtnLoginApple" } });
                                    await DisplayAlert(AppResources.GeneralDisplayAlertTitleError, AppResources.GeneralDisplayErrorTryAgain, AppResources.GeneralDisplayAlertBtnOK);
                                    return;
                                }

                                // A new Apple user starts with an empty BusinessId and Role.
                                // UserProfileImgUri and UserProfileEmailLogin come only from Apple
                                // data, or are left as they were.
                                Preferences.Set("UserId", userapple);
                                Preferences.Set("BusinessId", "");
                                Preferences.Set("Role", "");
                                Preferences.Set("UserProfileEmailLogin", account.Email);
                                Preferences.Set("UserProfileFirstName", account.Firstname);
                                Preferences.Set("UserProfileLastName", account.Lastname);

                                // The signup event is sent only for a newly created account,
                                // tagged with the UserId stored just above.
                                Analytics.TrackEvent("UserSignup", new Dictionary<string, string> { { "UserId", Preferences.Get("UserId", "") } });
                            }
                            else
                            {
                                isAppleAccess = false;
                                AppleIDToDeleteMessage = true;
                            }
                        }
                        else
                        {
                            // For an existing Apple user, UserProfileEmailLogin and the image URI
                            // are not touched.
                            Preferences.Set("UserId", userexists.UserId);
                            Preferences.Set("BusinessId", userexists.BusinessId);
                            Preferences.Set("Role", userexists.Role);

                            if (!Preferences.Get("UserProfilePreferencesToUpload", false))
                            {
                                Preferences.Set("UserProfileFirstName", userexists.FirstName);
                                Preferences.Set("UserProfileLastName", userexists.LastName);
                                Preferences.Set("UserProfileFiscalCode", userexists.FiscalCode);
                                Preferences.Set("MemberId", userexists.MemberId);
                                Preferences.Set("MobileKey", userexists.MobileKey);
                            }
                        }

                        // Runs even when no account was created because there was no email.
                        // isAppleAccess is then already false, and nothing below sets it back, so
                        // the page ends on the Apple ID message.
                        try
                        {
                            var cloudService = ServiceLocator.Instance.Resolve<Abstractions.ICloudService>();
                            await Navigation.PushPopupAsync(loadingPage, true);
                            // The password is the UserId read from Preferences, so it must be
                            // stored above before this call. For an existing user that is the
                            // server's UserId, and for a new user it is the AddUser reply.
                            MobileServiceUser guser = await cloudService.LoginAsync(new Models.UserAccount
                            {
                                Username = account.UserId,
                                Password = Preferences.Get("UserId", "")
                            });

                            await cloudService.StoreTokenInSecureStore();

                            //Sync OffCache Tables
                            try
                            {
                                await cloudService.SyncOfflineCacheAsync("");

                                //Download Data From WS
                                await funcDownloadWsToDb.DownloadFromWsNews();

                            }
                            catch { }

                        }
                        catch (Exception awe)
                        {
                            isAppleAccess = false;

                            var properties = new Dictionary<string, string> {
                                { "Event", "LoginPage" },
                                { "Sub-event", "BtnLoginApple" }
                                    };
                            Crashes.TrackError(awe, properties);
                        }
                        finally
                        {
                            // Removes the popup pushed inside this try, on both success and
                            // failure, before any alert or navigation.
                            await Navigation.RemovePopupPageAsync(loadingPage, true);
                        }
                        //Naviga in pagina 
                        if (isAppleAccess)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                Application.Current.MainPage = new AppShell();
                            });
                            return;
                        }
                        else if (AppleIDToDeleteMessage)
                        {
                            await DisplayAlert(AppResources.GeneralDisplayAlertTitleError, AppResources.LoginPageDisplayAlertAppleLoginErrorAppleIDExists, AppResources.GeneralDisplayAlertBtnOK);
                            return;
                        }
                        else
                        {
                            await DisplayAlert(AppResources.GeneralDisplayAlertTitleError, AppResources.GeneralDisplayErrorTryAgain, AppResources.GeneralDisplayAlertBtnOK);
                            return;
                        }
                    }
                    await DisplayAlert(AppResources.GeneralDisplayAlertTitleAlert, AppResources.LoginPageDisplayAlertAppleLoginError, AppResources.GeneralDisplayAlertBtnOK);
                    break;

                case LorraZo.Models.AppleSignInCredentialState.Revoked:
                case LorraZo.Models.AppleSignInCredentialState.NotFound:
                    break;
            }
        }

        private async void btnLoginGoogle_Clicked(object sender, EventArgs e)
        {
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                await DisplayAlert(AppResources.GeneralDisplayAlertTitleNoNetwork, AppResources.GeneralDisplayAlertMessageNoNetwork, AppResources.GeneralDisplayAlertBtnOK);
                return;
            }
            isGoogleAccess = true;
            try
            {
                // If a previous Google session still holds a token, it is logged out first, so
                // this attempt starts signed out.
                if (!string.IsNullOrEmpty(_googleService.AccessToken))
                    _googleService.Logout();

                // The handler is declared as null first so the lambda can refer to itself and
                // unsubscribe at its end. That makes it a one-shot handler for this attempt.
                EventHandler<Plugin.GoogleClient.GoogleClientResultEventArgs<Plugin.GoogleClient.Shared.GoogleUser>> userLoginDelegate = null;
                userLoginDelegate = async (object source, Plugin.GoogleClient.GoogleClientResultEventArgs<Plugin.GoogleClient.Shared.GoogleUser> result) =>
                {
                    // Only Completed runs the account chain. Error and Unauthorized show alerts,
                    // and Canceled does nothing.
                    switch (result.Status)
                    {
                        case Plugin.GoogleClient.GoogleActionStatus.Completed:
                            try
                            {
                                if (result.Data != null)
                                {
                                    IDictionary<string, string> dict = new Dictionary<string, string>();
                                    // Google users are looked up and logged in by their email.
                                    dict.Add("username", result.Data.Email.ToString());

                                    client = new MobileServiceClient(App.ApplicationURLTenant);
                                    var userexists = new ResultUserExists();

                                    await Navigation.PushPopupAsync(loadingPage, true);
                                    userexists = await client.InvokeApiAsync<ResultUserExists>("UserExists", System.Net.Http.HttpMethod.Get, dict);
                                    await Navigation.RemovePopupPageAsync(loadingPage, true);


                                    // A null result means a new user, who is registered with
                                    // AddUser. The rest mirrors the Apple branch, with provider
                                    // "google" and the Google Id as the token.
                                    if (userexists == null)
                                    {
                                        IDictionary<string, string> dictsocial = new Dictionary<string, string>();
                                        dictsocial.Add("businessid", "");
                                        dictsocial.Add("username", result.Data.Email.ToString());
                                        dictsocial.Add("password", Guid.NewGuid().ToString().Replace("-", ""));
                                        dictsocial.Add("provider", "google");
                                        dictsocial.Add("token", result.Data.Id.ToString());
                                        dictsocial.Add("role", "");
                                        // GivenName, Name and Email are converted without a null
                                        // check, so a missing value throws into the catch below.
                                        // FamilyName and Picture use ?. and may be stored as null.
                                        dictsocial.Add("firstname", result.Data.GivenName.ToString());
                                        dictsocial.Add("lastname", result.Data.FamilyName?.ToString());
                                        dictsocial.Add("fullname", result.Data.Name.ToString());
                                        dictsocial.Add("email", result.Data.Email.ToString());
                                        dictsocial.Add("phone", "");
                                        dictsocial.Add("address", "");
                                        dictsocial.Add("deviceid", "");
                                        dictsocial.Add("gender", "");
                                        dictsocial.Add("image", result.Data.Picture?.ToString());

                                        await Navigation.PushPopupAsync(loadingPage, true);
                                        var usersocial = await client.InvokeApiAsync<IDictionary<string, string>, string>("AddUser", dictsocial, System.Net.Http.HttpMethod.Post, null);
                                        await Navigation.RemovePopupPageAsync(loadingPage, true);

                                        Preferences.Set("UserId", usersocial);
                                        Preferences.Set("BusinessId", "");
                                        Preferences.Set("Role", "");
                                        Preferences.Set("UserProfileEmailLogin", result.Data.Email.ToString());
                                        Preferences.Set("UserProfileFirstName", result.Data.GivenName.ToString());
                                        Preferences.Set("UserProfileLastName", result.Data.FamilyName?.ToString());
                                        Preferences.Set("UserProfileImgUri", result.Data.Picture?.ToString());

                                        // The image is downloaded only when no local image path is
                                        // stored or the path is still "siluette.png". Any other
                                        // path is kept as it is.
                                        if (Preferences.Get("UserProfileImgPath", "") == "" || Preferences.Get("UserProfileImgPath", "") == "siluette.png")
                                        {
                                            await aps.DownloadUserProfileImage(result.Data.Picture?.ToString());
                                        }

                                        Analytics.TrackEvent("UserSignup", new Dictionary<string, string> { { "UserId", Preferences.Get("UserId", "") } });
                                    }
                                    else
                                    {
                                        Preferences.Set("UserId", userexists.UserId);
                                        Preferences.Set("BusinessId", userexists.BusinessId);
                                        Preferences.Set("Role", userexists.Role);
                                        Preferences.Set("UserProfileEmailLogin", result.Data.Email.ToString());

                                        if (!Preferences.Get("UserProfilePreferencesToUpload", false))
                                        {
                                            Preferences.Set("UserProfileFirstName", userexists.FirstName);
                                            Preferences.Set("UserProfileLastName", userexists.LastName);
                                            Preferences.Set("UserProfileFiscalCode", userexists.FiscalCode);
                                            Preferences.Set("MemberId", userexists.MemberId);
                                            Preferences.Set("MobileKey", userexists.MobileKey);
                                        }

                                        // The image URI is always refreshed from the server, even
                                        // when the local image path is kept and no download
                                        // happens.
                                        Preferences.Set("UserProfileImgUri", userexists.Image);
                                        if (Preferences.Get("UserProfileImgPath", "") == "" || Preferences.Get("UserProfileImgPath", "") == "siluette.png")
                                        {
                                            await aps.DownloadUserProfileImage(userexists.Image);
                                        }
                                    }



                                    try
                                    {
                                        var cloudService = ServiceLocator.Instance.Resolve<Abstractions.ICloudService>();
                                        await Navigation.PushPopupAsync(loadingPage, true);
                                        // As in the Apple path, the password is the UserId just
                                        // written to Preferences, so this depends on the branch
                                        // above having stored it.
                                        MobileServiceUser guser = await cloudService.LoginAsync(new Models.UserAccount
                                        {
                                            Username = result.Data.Email.ToString(),
                                            Password = Preferences.Get("UserId", "")
                                        });

                                        await cloudService.StoreTokenInSecureStore();

                                        //Sync OffCache Tables
                                        try
                                        {
                                            // Failures in the sync or download are swallowed. Only
                                            // the login or token step clears isGoogleAccess.
                                            await cloudService.SyncOfflineCacheAsync("");

                                            //Download Data From WS
                                            await funcDownloadWsToDb.DownloadFromWsNews();
                                        }
                                        catch { }
                                    }
                                    catch (Exception awe)
                                    {
                                        isGoogleAccess = false;

                                        var properties = new Dictionary<string, string> {
                                              { "Event", "LoginPage" },
                                              { "Sub-event", "BtnLoginGoogle" }
                                              };
                                        Crashes.TrackError(awe, properties);
                                    }
                                    finally
                                    {
                                        await Navigation.RemovePopupPageAsync(loadingPage, true);
                                    }

                                    if (isGoogleAccess)
                                    {
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            Application.Current.MainPage = new AppShell();
                                        });
                                    }
                                    else
                                        await DisplayAlert(AppResources.GeneralDisplayAlertTitleError, AppResources.GeneralDisplayErrorTryAgain, AppResources.GeneralDisplayAlertBtnOK);
                                }
                                else
                                    await DisplayAlert(AppResources.GeneralDisplayAlertTitleAlert, AppResources.LoginPageDisplayAlertGoogleLoginError, AppResources.GeneralDisplayAlertBtnOK);
                            }
                            catch (Exception awe)
                            {
                                // The popup may or may not be showing when an error lands here, so
                                // the stack is checked first and only a popup still shown is
                                // removed.
                                if (PopupNavigation.Instance.PopupStack.Contains(loadingPage))
                                    await Navigation.RemovePopupPageAsync(loadingPage, true);
                                await DisplayAlert(AppResources.GeneralDisplayAlertTitleAlert, AppResources.LoginPageDisplayAlertGoogleLoginError, AppResources.GeneralDisplayAlertBtnOK);

                                var properties = new Dictionary<string, string> {
                                    { "Event", "LoginPage" },
                                    { "Sub-event", "BtnLoginGoogleTryGeneral" }
                                        };
                                Crashes.TrackError(awe, properties);
                            }
                            break;
                        case Plugin.GoogleClient.GoogleActionStatus.Error:
                            await DisplayAlert(AppResources.GeneralDisplayAlertTitleAlert, AppResources.LoginPageDisplayAlertGoogleLoginError, AppResources.GeneralDisplayAlertBtnOK);
                            break;
                        case Plugin.GoogleClient.GoogleActionStatus.Unauthorized:
                            // This alert goes through Application.Current.MainPage rather than
                            // this page, and names the Unauthorized state in both its title and
                            // message.
                            await Application.Current.MainPage.DisplayAlert(AppResources.GeneralDisplayAlertUnauthorized, AppResources.LoginPageDisplayAlertGoogleLoginError + ": " + AppResources.GeneralDisplayAlertUnauthorized, AppResources.GeneralDisplayAlertBtnOK);
                            break;
                        case Plugin.GoogleClient.GoogleActionStatus.Canceled:
                            break;
                    }
                    // Runs after every status, so handlers do not pile up on the shared
                    // _googleService across repeated taps.
                    _googleService.OnLogin -= userLoginDelegate;
                };

                // Subscribed before LoginAsync is awaited, so the handler is in place when the
                // plugin reports the result.
                _googleService.OnLogin += userLoginDelegate;

                // Failures while starting the Google flow land in the outer catch. Failures inside
                // the handler are caught within it.
                await _googleService.LoginAsync();
            }
            catch (Exception awe)
            {
                await DisplayAlert(AppResources.GeneralDisplayAlertTitleAlert, AppResources.LoginPageDisplayAlertGoogleLoginError, AppResources.GeneralDisplayAlertBtnOK);

                var properties = new Dictionary<string, string> {
                    { "Event", "LoginPage" },
                    { "Sub-event", "BtnLoginTryGlobal" }
                        };
                Crashes.TrackError(awe, properties);
            }
        }

        private async void BtnLoginFacebook_Clicked(object sender, EventArgs e)
        {
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                await DisplayAlert(AppResources.GeneralDisplayAlertTitleNoNetwork, AppResources.GeneralDisplayAlertMessageNoNetwork, AppResources.GeneralDisplayAlertBtnOK);
                return;
            }
            isFacebookAccess = true;
            try
            {
                // Asks for the listed profile fields and the "email" permission. The reply comes
                // back as a JSON string in result.Data.
                var result = await Plugin.FacebookClient.CrossFacebookClient.Current.RequestUserDataAsync(
                    new[] { "id", "name", "first_name", "last_name", "email", "picture" }, new[] { "email" });
                // Cancelling ends the attempt silently. Any other status that is not Completed
                // gets the Facebook error alert.
                if (result.Status == Plugin.FacebookClient.FacebookActionStatus.Canceled)
                    return;

                if (result.Status == Plugin.FacebookClient.FacebookActionStatus.Completed)
                {
                    var profile = Newtonsoft.Json.Linq.JObject.Parse(result.Data);
                    // Casting a missing JSON field gives null, so a profile without email leaves
                    // fbEmail null. That null is then used as the username.
                    string fbId = (string)profile["id"], fbEmail = (string)profile["email"], fbName = (string)profile["name"];
                    string fbFirstName = (string)profile["first_name"], fbLastName = (string)profile["last_name"];
                    // The picture URL sits under picture.data.url. The null-conditional steps make
                    // a missing level give null instead of throwing.
                    string fbPicture = (string)profile["picture"]?["data"]?["url"];

                    IDictionary<string, string> dict = new Dictionary<string, string>();
                    dict.Add("username", fbEmail);

                    client = new MobileServiceClient(App.ApplicationURLTenant);
                    var userexists = new ResultUserExists();

                    await Navigation.PushPopupAsync(loadingPage, true);
                    userexists = await client.InvokeApiAsync<ResultUserExists>("UserExists", System.Net.Http.HttpMethod.Get, dict);
                    await Navigation.RemovePopupPageAsync(loadingPage, true);

                    // A null result means a new user, registered with provider "facebook" and the
                    // Facebook id as the token. The fields come from the parsed profile above.
                    if (userexists == null)
                    {
                        IDictionary<string, string> dictsocial = new Dictionary<string, string>();
                        dictsocial.Add("businessid", "");
                        dictsocial.Add("username", fbEmail);
                        dictsocial.Add("password", Guid.NewGuid().ToString().Replace("-", ""));
                        dictsocial.Add("provider", "facebook");
                        dictsocial.Add("token", fbId);
                        dictsocial.Add("role", "");
                        dictsocial.Add("firstname", fbFirstName);
                        dictsocial.Add("lastname", fbLastName);
                        dictsocial.Add("fullname", fbName);
                        dictsocial.Add("email", fbEmail);
                        dictsocial.Add("phone", "");
                        dictsocial.Add("address", "");
                        dictsocial.Add("deviceid", "");
                        dictsocial.Add("gender", "");
                        dictsocial.Add("image", fbPicture);

                        await Navigation.PushPopupAsync(loadingPage, true);
                        var usersocial = await client.InvokeApiAsync<IDictionary<string, string>, string>("AddUser", dictsocial, System.Net.Http.HttpMethod.Post, null);
                        await Navigation.RemovePopupPageAsync(loadingPage, true);

                        Preferences.Set("UserId", usersocial);
                        Preferences.Set("BusinessId", "");
                        Preferences.Set("Role", "");
                        Preferences.Set("UserProfileEmailLogin", fbEmail);
                        Preferences.Set("UserProfileFirstName", fbFirstName);
                        Preferences.Set("UserProfileLastName", fbLastName);
                        Preferences.Set("UserProfileImgUri", fbPicture);

                        // As in the Google path, the image is downloaded only when no custom local
                        // image path is stored.
                        if (Preferences.Get("UserProfileImgPath", "") == "" || Preferences.Get("UserProfileImgPath", "") == "siluette.png")
                        {
                            await aps.DownloadUserProfileImage(fbPicture);
                        }

                        Analytics.TrackEvent("UserSignup", new Dictionary<string, string> { { "UserId", Preferences.Get("UserId", "") } });
                    }
                    else
                    {
                        Preferences.Set("UserId", userexists.UserId);
                        Preferences.Set("BusinessId", userexists.BusinessId);
                        Preferences.Set("Role", userexists.Role);
                        Preferences.Set("UserProfileEmailLogin", fbEmail);

                        if (!Preferences.Get("UserProfilePreferencesToUpload", false))
                        {
                            Preferences.Set("UserProfileFirstName", userexists.FirstName);
                            Preferences.Set("UserProfileLastName", userexists.LastName);
                            Preferences.Set("UserProfileFiscalCode", userexists.FiscalCode);
                            Preferences.Set("MemberId", userexists.MemberId);
                            Preferences.Set("MobileKey", userexists.MobileKey);
                        }

                        Preferences.Set("UserProfileImgUri", userexists.Image);
                        if (Preferences.Get("UserProfileImgPath", "") == "" || Preferences.Get("UserProfileImgPath", "") == "siluette.png")
                        {
                            await aps.DownloadUserProfileImage(userexists.Image);
                        }
                    }

                    try
                    {
                        var cloudService = ServiceLocator.Instance.Resolve<Abstractions.ICloudService>();
                        await Navigation.PushPopupAsync(loadingPage, true);
                        // Logs in with the Facebook email and the UserId stored just above as the
                        // password.
                        MobileServiceUser guser = await cloudService.LoginAsync(new Models.UserAccount
                        {
                            Username = fbEmail,
                            Password = Preferences.Get("UserId", "")
                        });

                        await cloudService.StoreTokenInSecureStore();

                        //Sync OffCache Tables
                        try
                        {
                            await cloudService.SyncOfflineCacheAsync("");

                            //Download Data From WS
                            await funcDownloadWsToDb.DownloadFromWsNews();
                        }
                        catch { }
                    }
                    catch (Exception awe)
                    {
                        // Only a failure in the login or token step lands here. Sync and download
                        // errors were already swallowed by the inner catch.
                        isFacebookAccess = false;

                        var properties = new Dictionary<string, string> {
                            { "Event", "LoginPage" },
                            { "Sub-event", "BtnLoginFacebook" }
                            };
                        Crashes.TrackError(awe, properties);
                    }
                    finally
                    {
                        await Navigation.RemovePopupPageAsync(loadingPage, true);
                    }

                    if (isFacebookAccess)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Application.Current.MainPage = new AppShell();
                        });
                    }
                    else
                        await DisplayAlert(AppResources.GeneralDisplayAlertTitleError, AppResources.GeneralDisplayErrorTryAgain, AppResources.GeneralDisplayAlertBtnOK);
                }
                else
                    await DisplayAlert(AppResources.GeneralDisplayAlertTitleAlert, AppResources.LoginPageDisplayAlertFacebookLoginError, AppResources.GeneralDisplayAlertBtnOK);
            }
            catch (Exception awe)
            {
                // The popup may have been left up by a failed UserExists or AddUser call. It is
                // removed only if still on the stack.
                if (PopupNavigation.Instance.PopupStack.Contains(loadingPage))
                    await Navigation.RemovePopupPageAsync(loadingPage, true);
                await DisplayAlert(AppResources.GeneralDisplayAlertTitleAlert, AppResources.LoginPageDisplayAlertFacebookLoginError, AppResources.GeneralDisplayAlertBtnOK);

                var properties = new Dictionary<string, string> {
                    { "Event", "LoginPage" },
                    { "Sub-event", "BtnLoginFacebookTryGeneral" }
                        };
                Crashes.TrackError(awe, properties);
            }
        }

        // Demo only: enters as the guest that HomeSchedules recognises.
        private void btnSkip_Clicked(object sender, EventArgs e)
        {
            // Only the two name preferences are set. No UserId, token or cloud login is done
            // before the shell replaces the page.
            Preferences.Set("UserProfileFirstName", "visitor2000");
            Preferences.Set("UserProfileLastName", "2000visitor");
            // Replaced directly, without BeginInvokeOnMainThread, because a button click handler
            // already runs on the UI thread.
            Application.Current.MainPage = new AppShell();
        }

        private void ShowPass(object sender, EventArgs e)
        {
            // Toggles the password mask. The label uses the app's primary color while the text is
            // shown and gray while it is hidden.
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

        private async void TapGestureRecognizerPrivacy_Tapped(object sender, EventArgs e)
        {
            // Ignores the tap while another guarded action is running, so a double tap opens only
            // one modal.
            if (_userTapped)
            {
                return;
            }
            _userTapped = true;

            // Wrapping the page in a NavigationPage gives the modal its own navigation stack.
            await Navigation.PushModalAsync(new NavigationPage(new PrivacyPolicyPage()));

            // Cleared once the modal has been pushed, not when it closes. The close then triggers
            // OnAppearing, which _pageLoaded turns into a no-op.
            _userTapped = false;
        }

        private async void TapGestureRecognizerTerms_Tapped(object sender, EventArgs e)
        {
            // Same guard as the privacy tap. It shares _userTapped, so a login in progress also
            // blocks this.
            if (_userTapped)
            {
                return;
            }
            _userTapped = true;

            // Opened as a modal inside its own NavigationPage, like the other information pages.
            await Navigation.PushModalAsync(new NavigationPage(new TermsOfServicePage()));

            _userTapped = false;
        }

        private async void BtnSignup_Clicked(object sender, EventArgs e)
        {
            // Shares the guard with login, so signup cannot open while an email login is running.
            if (_userTapped)
            {
                return;
            }
            _userTapped = true;

            // Signup opens modally. Any account it creates has to be signed in through this page
            // afterwards.
            await Navigation.PushModalAsync(new NavigationPage(new SignupPage()));

            _userTapped = false;
        }

        private async void BtnForgot_Clicked(object sender, EventArgs e)
        {
            // Same single-flight guard, applied to the password recovery page.
            if (_userTapped)
            {
                return;
            }
            _userTapped = true;

            // Opened modally in its own NavigationPage. The guard is released as soon as the push
            // completes.
            await Navigation.PushModalAsync(new NavigationPage(new ForgotPage()));

            _userTapped = false;
        }
    }
}
