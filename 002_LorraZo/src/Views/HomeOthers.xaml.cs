/*
 * Shows the signed-in user's profile header and a menu of options, and sends each tapped option to
 * a page, the browser, the share sheet or the login screen. The constructor fills the header from
 * stored preferences, subscribes to messages from the settings and profile pages, and refreshes
 * the profile picture in the background. OnAppearing and OnDisappearing attach and detach the
 * connectivity handler. That handler shows or hides an offline banner and, once the device is
 * online again, asks the cloud service to sync its offline cache. One flag stops menu taps from
 * being handled while an earlier one is still awaiting.
 */
using System.Threading.Tasks;
using System.IO;
using System.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LorraZo.Resources;
using LorraZo.Services;
using Xamarin.Essentials;
using LorraZo.Models;
using LorraZo.Helpers;
using LorraZo.Abstractions;

namespace LorraZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomeOthers : ContentPage
    {
        /// <summary>
        /// Resolved once in the constructor and used only to sync the offline cache when internet
        /// access returns.
        /// </summary>
        private readonly ICloudService cloudService;
        /// <summary>
        /// Set while a menu option is being handled, so a second selection that arrives before the
        /// awaited action finishes is ignored. It is cleared in each case branch and again at the
        /// end of the handler.
        /// </summary>
        private bool _userTapped;

        /// <summary>
        /// Used only by the background task that downloads the profile image.
        /// </summary>
        private readonly ApiServices aps = new ApiServices();

        public HomeOthers()
        {
            InitializeComponent();

            cloudService = ServiceLocator.Instance.Resolve<ICloudService>();

            // The demo branch applies only in demo mode when both stored names equal the fixed
            // guest values. The header then shows the app-level name and image, and no message
            // subscriptions or image download are set up.
            if (App.IsDemo 
                && Preferences.Get("UserProfileFirstName", "")=="guest20000101" && Preferences.Get("UserProfileLastName", "")== "20000101guest")
            {
                lblEmail.IsVisible = false;
                lblFullName.Text = App.MainName;
                imgProfile.Source = App.ImageTenant;
            } 
            else 
            {
                lblEmail.IsVisible = true;

                // When the settings page reports a new image, both upload flags are raised so the
                // image and preferences are sent later. The picture is then reloaded from the
                // stored path.
                MessagingCenter.Subscribe<UserSettingsPage>(
                    this,
                    "UpdateImageProfile",
                    (sender) => {
                        Preferences.Set("UserProfilePreferencesToUpload", true); 
                        Preferences.Set("UserProfileImageToUpload", true); 
                        LoadProfileImg();
                    });

                // Rebuilds the shown name from the stored first and last names each time the
                // profile page sends this message.
                MessagingCenter.Subscribe<UserProfilePage>(
                    this,
                    "UpdateUserProfileFullName",
                    (sender) => {
                        lblFullName.Text = Preferences.Get("UserProfileFirstName", "") + " " + Preferences.Get("UserProfileLastName", "");
                    });

                lblEmail.Text = Preferences.Get("UserProfileEmailLogin", "");
                // With no names stored this gives a single space, because both defaults are empty.
                lblFullName.Text = Preferences.Get("UserProfileFirstName", "") + " " + Preferences.Get("UserProfileLastName", "");

                // Runs in the background. It downloads the image only when both path and URI are
                // stored and the local file is missing or is still the placeholder; the picture
                // itself is set on the main thread.
                Task.Run(async () =>
                {
                    if (Preferences.Get("UserProfileImgPath", "") != "" && Preferences.Get("UserProfileImgUri", "") != "")
                    { 
                        if (!File.Exists(Preferences.Get("UserProfileImgPath", "")) || Preferences.Get("UserProfileImgPath", "")=="siluette.png")
                        {
                            await aps.DownloadUserProfileImage(Preferences.Get("UserProfileImgUri", ""));
                            if(Preferences.Get("UserProfileImgUri", "")=="siluette.png")
                            {
                                Device.BeginInvokeOnMainThread(() => imgProfile.Source = "siluette.png");
                            }
                        }
                    }
                    // Runs whether or not a download happened, so the picture matches whatever
                    // path is stored after any download.
                    Device.BeginInvokeOnMainThread(LoadProfileImg);
                });
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Pairs with the subscription in OnAppearing, so each appearance adds the handler once
            // and the hidden page does not react to network changes.
            Connectivity.ConnectivityChanged -= Connectivity_ConnectivityChanged;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Read again on each appearance because changes made while the page was hidden were
            // not observed.
            App.isInternetAccess = Connectivity.NetworkAccess == NetworkAccess.Internet;
            Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
            lblInternetConnection.IsVisible = !App.isInternetAccess;

            // The options depend on the stored role and are rebuilt on every appearance, so a role
            // change shows when the user returns.
            lstMyOptions.ItemsSource = LstMyOptionsDataSource.GetList(Preferences.Get("Role", ""));
        }

        /// <summary>
        /// Does nothing when no path is stored. If a stored path has no file, the placeholder name
        /// replaces it, so the constructor's background check will download again on the next
        /// visit.
        /// </summary>
        protected void LoadProfileImg()
        {
            if (Preferences.Get("UserProfileImgPath", "") != "")
            {
                if (File.Exists(Preferences.Get("UserProfileImgPath", "")))
                {
                    imgProfile.Source = Preferences.Get("UserProfileImgPath", "");
                }
                else
                {
                    imgProfile.Source = "siluette.png";
                    Preferences.Set("UserProfileImgPath", "siluette.png");
                }
            }
        }

        /// <summary>
        /// The banner is made visible before it slides to offset 0, and is hidden only after it
        /// slides 100 units down. Each move takes 750 ms.
        /// </summary>
        async void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            App.isInternetAccess = Connectivity.NetworkAccess == NetworkAccess.Internet;

            if (!App.isInternetAccess)
            {
                lblInternetConnection.IsVisible = true;
                await lblInternetConnection.TranslateTo(0, 0, 750);
            }
            else
            {
                await lblInternetConnection.TranslateTo(0, 100, 750);
                lblInternetConnection.IsVisible = false;

                try
                {
                    // A sync is attempted only when internet access returns. Any exception it
                    // throws is caught here, because otherwise it would escape this async void
                    // handler.
                    await cloudService.SyncOfflineCacheAsync("");
                }
                catch { }
            }
        }

        private async void LstMyOptions_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (_userTapped) return;

            var menuOption = e.SelectedItem as LstMyOptionsDataSource;
            if (menuOption == null)
                return;

            _userTapped = true;

            switch (menuOption.Tag)
            {
                case "usersettings":
                    await Navigation.PushAsync(new UserSettingsPage());
                    _userTapped = false;
                    break;
                case "businessinformation":
                    await Navigation.PushModalAsync(new NavigationPage(new BusinessProfilePage()));
                    _userTapped = false;
                    break;
                case "services":
                    // Business users without a stored business id are sent to the business profile
                    // form first. The same check guards each business-only option below.
                    if (Preferences.Get("BusinessId", "") == "" && Preferences.Get("Role", "") == RoleType.Business)
                    {
                        await Navigation.PushModalAsync(new NavigationPage(new BusinessProfilePage()));
                        _userTapped = false;
                        break;
                    }
                    await Navigation.PushAsync(new ServicesListPage());
                    _userTapped = false;
                    break;
                case "workinghours":
                    if (Preferences.Get("BusinessId", "") == "" && Preferences.Get("Role", "") == RoleType.Business)
                    {
                        await Navigation.PushModalAsync(new NavigationPage(new BusinessProfilePage()));
                        _userTapped = false;
                        break;
                    }
                    await Navigation.PushModalAsync(new NavigationPage(new CalendarListPage()));
                    _userTapped = false;
                    break;
                case "customers":
                    if (Preferences.Get("BusinessId", "") == "" && Preferences.Get("Role", "") == RoleType.Business)
                    {
                        await Navigation.PushModalAsync(new NavigationPage(new BusinessProfilePage()));
                        _userTapped = false;
                        break;
                    }
                    await Navigation.PushAsync(new SearchEntityPage(true));
                    _userTapped = false;
                    break;
                case "print":
                    if (Preferences.Get("BusinessId", "") == "" && Preferences.Get("Role", "") == RoleType.Business)
                    {
                        await Navigation.PushModalAsync(new NavigationPage(new BusinessProfilePage()));
                        _userTapped = false;
                        break;
                    }
                    // The playbill address is the resource format string with the business code
                    // filled in.
                    await Browser.OpenAsync(string.Format(AppResources.HomeOthersPlaybillURI, App.BusinessCode), BrowserLaunchMode.SystemPreferred);
                    _userTapped = false;
                    break;
                case "businessedition":
                    if (Preferences.Get("BusinessId", "") == "" && Preferences.Get("Role", "") == RoleType.Business)
                    {
                        await Navigation.PushModalAsync(new NavigationPage(new BusinessProfilePage()));
                        _userTapped = false;
                        break;
                    }
                    _userTapped = false;
                    break;
                case "social":
                    string title = AppResources.HomeOthersShareTitle;
                    string text = AppResources.HomeOthersShareText;
                    // Business users always get the business title, but get the business text only
                    // when a business code is set. For example, the Business role with an empty
                    // code gives the business title with the generic text.
                    if(Preferences.Get("Role", "")==RoleType.Business)
                    {
                        title = AppResources.HomeOthersShareTitleBusiness;
                        if(!string.IsNullOrWhiteSpace(App.BusinessCode)) 
                        {
                            text = string.Format(AppResources.HomeOthersShareTextBusiness, App.BusinessCode);
                        }
                    }

                    await Share.RequestAsync(new ShareTextRequest
                    {
                        Title = title,
                        Text = text,
                        Uri = AppResources.HomeOthersShareURI
                    });
                    _userTapped = false;
                    break;
                case "rateus":
                    await Launcher.OpenAsync(new System.Uri(App.StoreRateReview));
                    _userTapped = false;
                    break;
                case "website":
                    await Browser.OpenAsync("https://www.municipal-app.example", BrowserLaunchMode.SystemPreferred);
                    _userTapped = false;
                    break;
                case "support":
                    await Navigation.PushAsync(new SupportPage());
                    _userTapped = false;
                    break;
                case "about":
                    await Navigation.PushAsync(new AboutPage());
                    _userTapped = false;
                    break;
                // Clears the value stored under CIpa, then replaces the whole navigation stack
                // with a new login page. The tologin option does the same but leaves that value
                // unchanged.
                case "chooseportalpage":
                    _userTapped = false;
                    Preferences.Set("CIpa", "");
                    Application.Current.MainPage = new NavigationPage(new LoginPage());
                    break;
                case "tologin":
                    _userTapped = false;
                    Application.Current.MainPage = new NavigationPage(new LoginPage());
                    break;
            }

            // Runs after every case, and also when the tag matches no case. Clearing SelectedItem
            // lets the same option be tapped again. It also raises ItemSelected with a null item,
            // which the null check above ignores.
            _userTapped = false;
            lstMyOptions.SelectedItem = null;
        }
    }
}
