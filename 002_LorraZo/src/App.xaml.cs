/*
 * Sets up the Xamarin.Forms application and keeps app-wide state in static members that other
 * pages read and write: tenant settings, subscription flags, theme colors, deep-link data and a
 * lazily opened local database. The constructor registers the cloud service, captures the Firebase
 * push token and wires push handlers that raise the schedule-refresh flag and, while the app is in
 * the foreground, fire OnResumeHandler, then shows a splash page. OnStart and OnResume mark the
 * app as foreground and apply the theme through SetTheme, which takes brand colors from saved
 * preferences and writes a light or dark palette into the application resources.
 * OnAppLinkRequestReceived routes incoming links by their first path segment.
 */
namespace LorraZo
{
    using System;
    using System.Collections.Generic;
    using LorraZo.Abstractions;
    using LorraZo.Helpers;
    using LorraZo.Models;
    using LorraZo.Resources;
    using LorraZo.Services;
    using LorraZo.Services.DbContexts;
    using LorraZo.Views;
    using Microsoft.AppCenter;
    using Microsoft.AppCenter.Analytics;
    using Microsoft.AppCenter.Crashes;
    using Plugin.FirebasePushNotification;
    using SQLite;
    using Syncfusion.Licensing;
    using Xamarin.Essentials;
    using Xamarin.Forms;

    public partial class App : Application
    {
        public static bool IsDemo = false;
        public static SQLiteConnection db;

        /// <summary>
        /// Raised with a null sender on every resume and also, while IsInForeground is true, on
        /// each received push notification, so subscribers cannot tell the two causes apart.
        /// </summary>
        public EventHandler OnResumeHandler;

        /// <summary>
        /// Raised with a null sender from OnSleep, after IsInForeground has already been cleared.
        /// </summary>
        public EventHandler OnSleepHandler;

        public static IContactsService _contactsService;

        public static string AzureStorageConnection { get; set; }

        public static string CodiceIPA;
        public static string GPortal;

        /// <summary>
        /// Set to true by both the received and the opened push handlers; nothing in this file sets
        /// it back to false.
        /// </summary>
        public static bool PushRefreshSchedule { get; set; } = false;
        /// <summary>
        /// True from OnStart or OnResume until OnSleep; the push-received handler reads it to
        /// decide whether to raise OnResumeHandler.
        /// </summary>
        public static bool IsInForeground { get; set; } = false;
        public static string Istance { get; set; }
        public static string PushNotificationKey { get; set; }
        public static string StoreRateReview { get; set; }
        public static string MainName;
        public static string MonthProductName { get; set; }

        public static bool isInternetAccess { get; set; }
        public static bool HasCalendar { get; set; } = false;
        public static bool HasService { get; set; } = false;
        public static int SegmentSelected { get; set; } = 0;
        public static bool IsBusinessDisabled { get; set; } = false;
        public static int TrialDayLeft { get; set; } = 0;
        public static bool IsSubscriptionActive { get; set; } = false;

        public static string BusinessCode { get; set; }

        /// <summary>
        /// new DateTime() is DateTime.MinValue, so until a date is assigned this holds the minimum
        /// value rather than today.
        /// </summary>
        public static DateTime ScheduleSelectedDate { get; set; } = new DateTime();

        public static bool IsTwelveHourFormat { get; set; } = false;

        public static string CurrentAppVersion { get; set; }

        public static string CustomizedMessage { get; set; }

        public static bool IsBusinessRole { get; set; } = false;

        /// <summary>
        /// Empty rather than null, so readers can compare it to "" without a null check; the
        /// "dlink" link case fills it and clears it again when it opens the reset page at once.
        /// </summary>
        public static string DeepLinkCase { get; set; } = "";

        public static string DeepLinkValue { get; set; } = "";


        // Colors
        public static string PrimaryColor { get; set; }
        /// <summary>
        /// PrimaryColor and SecondaryColor come from preferences in SetTheme; these remaining color
        /// strings are overwritten by the light or dark palette on each SetTheme call.
        /// </summary>
        public static string SecondaryColor { get; set; }
        public static string BackgroundColor { get; set; }
        public static string SecondaryBackgroundColor { get; set; }
        public static string NavigationBarBackgroundColor { get; set; }
        public static string MainLabelColor { get; set; }
        public static string SystemRedColor { get; set; }
        public static string SystemGreenColor { get; set; }
        public static string IconColor { get; set; }
        public static string HeaderBackgroundColor { get; set; }
        public static string ButtonBackgroundDisabled { get; set; }

        public static string ImageTenant;
        public static string ApplicationURLTenant;

        public static bool NoInternetConnection = false;

        public static bool FirstStart { get; set; } = true;

        /// <summary>
        /// A single shared instance, created once when the type is first initialized.
        /// </summary>
        public static Models.Contact ImportContact = new Models.Contact();

        /// <summary>
        /// The manager is opened on first access with dbPath, and every later access returns that
        /// same instance.
        /// </summary>
        public static DatabaseManager Database
        {
            get
            {
                if (database == null)
                {
                    database = new DatabaseManager(dbPath);
                }
                return database;
            }
        }

        /// <summary>
        /// All three files sit under the app data directory; of them, only dbPath is used in this
        /// file, by Database.
        /// </summary>
        public static string dbNistPath = System.IO.Path.Combine(FileSystem.AppDataDirectory, "nist.db");
        public static string dbPathsync = System.IO.Path.Combine(FileSystem.AppDataDirectory, "offlinecache.db");
        public static string dbPath = System.IO.Path.Combine(FileSystem.AppDataDirectory, "LorraZo.db");

        static DatabaseManager database;

        public static string ApiIoKey;

        /// <summary>
        /// Read by OnStart to build the App Center secret string; unset values are concatenated as
        /// empty text.
        /// </summary>
        public static string AppCenteriOS;
        public static string AppCenterAndroid;

        //IO APP
        public static bool IsAppIOEnabled;
        public static bool IsAppIOInstalled;
        public static string AppIOStore;

        public static bool IsPortal;
        public static string CdPortal;

        public App(IContactsService contactsService)
        {
            SyncfusionLicenseProvider.RegisterLicense("YOUR_SYNCFUSION_LICENSE_KEY");
            AppResources.Culture = Plugin.Multilingual.CrossMultilingual.Current.DeviceCultureInfo;
            _contactsService = contactsService;
            InitializeComponent();

            // Registers AzureCloudService as the implementation handed out for ICloudService by
            // ServiceLocator.
            ServiceLocator.Instance.Add<ICloudService, Services.AzureCloudService>();

            // The latest Firebase token is kept in PushNotificationKey: the current one at start,
            // replaced by any later one on every refresh.
            PushNotificationKey = CrossFirebasePushNotification.Current.Token;
            // Only a string is assigned here; any exception is reported to App Center together
            // with the new token, or "" when that token is null.
            CrossFirebasePushNotification.Current.OnTokenRefresh += (s, p) =>
            {
                try
                {
                    PushNotificationKey = p.Token;
                }
                catch (Exception err)
                {
                    Crashes.TrackError(err, new Dictionary<string, string>
                            {
                                { "Token", p.Token ?? ""},
                                { "Event", "App(IContactsService contactsService)"},
                                { "Sub-event", "Current.OnTokenRefresh"}
                            });
                }
            };
            // The flag is raised in every case; OnResumeHandler runs only in the foreground, so a
            // notification that arrives in the background leaves just the flag set.
            CrossFirebasePushNotification.Current.OnNotificationReceived += (s, p) =>
            {
                try
                {
                    PushRefreshSchedule = true;

                    if (IsInForeground)
                    {
                        OnResumeHandler?.Invoke(null, new EventArgs());
                    }
                }
                catch (FeatureNotSupportedException fnsEx)
                {
                    // Handle not supported on device exception
                    Crashes.TrackError(fnsEx, new Dictionary<string, string>
                            {
                                { "Error", "Feature not supported on device"},
                                { "Event", "App(IContactsService contactsService)"},
                                { "Sub-event", "Current.OnNotificationReceived"}
                            });
                    // The same exception is tracked a second time, without properties.
                    Crashes.TrackError(fnsEx);
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex, new Dictionary<string, string>
                            {
                                { "Error", "Other error has occurred"},
                                { "Event", "App(IContactsService contactsService)"},
                                { "Sub-event", "Current.OnNotificationReceived"}
                            });
                }

            };
            // Raises the refresh flag and writes each key and value of the notification data to
            // the debug output; OnResumeHandler is not invoked here.
            CrossFirebasePushNotification.Current.OnNotificationOpened += (s, p) =>
            {
                PushRefreshSchedule = true;
                foreach (var data in p.Data)
                {
                    System.Diagnostics.Debug.WriteLine($"{data.Key} : {data.Value}");
                }

            };

            // The splash page is wrapped in a NavigationPage, so it can push further pages onto
            // its stack.
            base.MainPage = new NavigationPage(new Splash());
        }

        protected override void OnStart()
        {          

            base.OnStart();
            IsInForeground = true;

            // Builds a per-platform secret; with keys "A" and "I" the string is
            // "android=A;ios=I;". Analytics and Crashes are enabled here; the Crashes.TrackError
            // calls in the push handlers depend on this start.
            AppCenter.Start("android=" + AppCenterAndroid + ";ios=" + AppCenteriOS + ";",
                      typeof(Analytics), typeof(Crashes));
            // Applies the palette that matches the operating system's current light or dark theme.
            SetTheme(DependencyService.Get<IEnvironment>().GetOperatingSystemTheme());
        }

        protected override void OnSleep()
        {
            // Cleared before OnSleepHandler runs, so subscribers already see the app as being in
            // the background.
            IsInForeground = false;

            OnSleepHandler?.Invoke(null, new EventArgs());
        }

        protected override void OnResume()
        {
            base.OnResume();

            IsInForeground = true;

            // Subscribers run before the theme is reapplied, so at this point they still see the
            // previous palette's colors.
            OnResumeHandler?.Invoke(null, new EventArgs());

            var theme = DependencyService.Get<IEnvironment>().GetOperatingSystemTheme();
            SetTheme(theme);

            // Sent after SetTheme, so receivers read the updated static colors and resources.
            MessagingCenter.Send<App>(this, "App_ChangeTheme");
        }
        /// <summary>
        /// Preferences.Get falls back to the current static value when a key is missing, so saved
        /// brand colors win and otherwise PrimaryColor and SecondaryColor stay unchanged. Both
        /// branches write the same set of resource keys; besides the background colors, they differ
        /// in NavigationBarTitleColor, which uses MainLabelColor in light and SecondaryColor in
        /// dark.
        /// </summary>
        void SetTheme(Theme theme)
        {
            PrimaryColor = Preferences.Get("LastPrimaryColor", PrimaryColor);
            SecondaryColor = Preferences.Get("LastSecondaryColor", SecondaryColor);

            Xamarin.Forms.Application.Current.Resources["PrimaryColor"] = Color.FromHex(PrimaryColor);
            Xamarin.Forms.Application.Current.Resources["SecondaryColor"] = Color.FromHex(SecondaryColor);

            // Any theme value other than Light takes the dark branch.
            if (theme == Theme.Light)
            {
                BackgroundColor = "#FFFFFF";
                Xamarin.Forms.Application.Current.Resources["BackgroundColor"] = Color.FromHex(BackgroundColor);
                SecondaryBackgroundColor = "#F7F9FE";
                MainLabelColor = "#000000";
                Xamarin.Forms.Application.Current.Resources["MainLabelColor"] = Color.FromHex(MainLabelColor);
                IconColor = "#8E8E93";
                NavigationBarBackgroundColor = "#EFEFF4";
                Xamarin.Forms.Application.Current.Resources["NavigationBarBackgroundColor"] = Color.FromHex(NavigationBarBackgroundColor);
                Xamarin.Forms.Application.Current.Resources["NavigationBarTitleColor"] = Color.FromHex(MainLabelColor);
                Xamarin.Forms.Application.Current.Resources["NavigationBarForegroundColor"] = Color.FromHex(PrimaryColor);
                Xamarin.Forms.Application.Current.Resources["TabBarBackgroundColor"] = Color.FromHex("#EFEFF4");
                Xamarin.Forms.Application.Current.Resources["TabBarTitleColor"] = Color.FromHex(PrimaryColor);
                Xamarin.Forms.Application.Current.Resources["TabBarUnselectedColor"] = Color.Gray;
                ButtonBackgroundDisabled = "#EEEEEE";
                Xamarin.Forms.Application.Current.Resources["ButtonBackgroundDisabled"] = Color.FromHex("#EEEEEE");
                Xamarin.Forms.Application.Current.Resources["SecondaryBackgroundColor"] = Color.FromHex("#F7F9FE");
                Xamarin.Forms.Application.Current.Resources["IconColor"] = Color.FromHex(IconColor);
                Xamarin.Forms.Application.Current.Resources["BackGrayColor"] = Color.FromHex("#E5E5E5");
                Xamarin.Forms.Application.Current.Resources["BackGrayMediumColor"] = Color.FromHex("#E6E6E6");
                Xamarin.Forms.Application.Current.Resources["SystemBlue"] = Color.FromHex("#007AFF");
                SystemRedColor = "#ff3b30";
                Xamarin.Forms.Application.Current.Resources["SystemRed"] = Color.FromHex(SystemRedColor);
                SystemGreenColor = "#34c759";
                Xamarin.Forms.Application.Current.Resources["SystemGreen"] = Color.FromHex(SystemGreenColor);
                Xamarin.Forms.Application.Current.Resources["BarBackgroundColor"] = Color.FromHex(NavigationBarBackgroundColor);
                Xamarin.Forms.Application.Current.Resources["BarTextColor"] = Color.FromHex(MainLabelColor);
            }
            else
            {
                BackgroundColor = "#000000";
                Xamarin.Forms.Application.Current.Resources["BackgroundColor"] = Color.FromHex(BackgroundColor);
                SecondaryBackgroundColor = "#212121";
                MainLabelColor = "#FFFFFF";
                Xamarin.Forms.Application.Current.Resources["MainLabelColor"] = Color.FromHex(MainLabelColor);
                IconColor = "#8E8E93";
                NavigationBarBackgroundColor = "#000000";
                Xamarin.Forms.Application.Current.Resources["NavigationBarBackgroundColor"] = Color.FromHex(NavigationBarBackgroundColor);
                Xamarin.Forms.Application.Current.Resources["NavigationBarTitleColor"] = Color.FromHex(SecondaryColor);
                Xamarin.Forms.Application.Current.Resources["NavigationBarForegroundColor"] = Color.FromHex(PrimaryColor);
                Xamarin.Forms.Application.Current.Resources["TabBarBackgroundColor"] = Color.FromHex("#000000");
                Xamarin.Forms.Application.Current.Resources["TabBarTitleColor"] = Color.FromHex(PrimaryColor);
                Xamarin.Forms.Application.Current.Resources["TabBarUnselectedColor"] = Color.Gray;
                ButtonBackgroundDisabled = "#1C1B20";
                Xamarin.Forms.Application.Current.Resources["ButtonBackgroundDisabled"] = Color.FromHex("#1C1B20");
                Xamarin.Forms.Application.Current.Resources["SecondaryBackgroundColor"] = Color.FromHex("#212121");
                Xamarin.Forms.Application.Current.Resources["IconColor"] = Color.FromHex(IconColor);
                Xamarin.Forms.Application.Current.Resources["BackGrayColor"] = Color.FromHex("#323234");
                Xamarin.Forms.Application.Current.Resources["BackGrayMediumColor"] = Color.FromHex("#E6E6E6");
                Xamarin.Forms.Application.Current.Resources["SystemBlue"] = Color.FromHex("#0a84ff");
                SystemRedColor = "#ff453a";
                Xamarin.Forms.Application.Current.Resources["SystemRed"] = Color.FromHex(SystemRedColor);
                SystemGreenColor = "#30d158";
                Xamarin.Forms.Application.Current.Resources["SystemGreen"] = Color.FromHex(SystemGreenColor);
                Xamarin.Forms.Application.Current.Resources["BarBackgroundColor"] = Color.FromHex(NavigationBarBackgroundColor);
                Xamarin.Forms.Application.Current.Resources["BarTextColor"] = Color.FromHex(MainLabelColor);
            }
        }
        /// <summary>
        /// Only hosts ending with the configured domain, compared case-insensitively, are routed.
        /// For the path "/dlink/abc" the segments are "/", "dlink/" and "abc", giving PathName
        /// "dlink" and PathValue "abc"; with "/dlink/abc/" the value keeps its slash as "abc/".
        /// </summary>
        protected override void OnAppLinkRequestReceived(Uri uri)
        {
            if ((uri.Host.EndsWith("municipal-app.example", StringComparison.OrdinalIgnoreCase)))
            {
                // More than one segment means the path has something after the root "/".
                if (uri.Segments != null && uri.Segments.Length > 1)
                {
                    var PathName = uri.Segments[1].Replace("/", "");
                    var PathValue = "";

                    // With a path such as "/dlink" there is no third segment; the index error is
                    // caught and the value stays empty.
                    try
                    {
                        PathValue = uri.Segments[2];
                    }
                    catch
                    {
                        PathValue = "";
                    }

                    switch (PathName)
                    {
                        // Nothing is done for "start" beyond the base call at the end.
                        case "start":
                            break;

                        // The link is recorded in DeepLinkCase and DeepLinkValue for the schedule
                        // to read later; on the login page the reset page opens at once. Every "&"
                        // is stripped from the value, so "a&b" is stored as "ab".
                        case "dlink":
                            DeepLinkCase = "dlink";
                            DeepLinkValue = PathValue.Replace("&","");
                            // Clearing DeepLinkCase keeps the link from being handled a second
                            // time later; the modal push is started but not awaited.
                            if (MainPage is NavigationPage login && login.RootPage is LoginPage)
                            {
                                DeepLinkCase = "";
                                login.Navigation.PushModalAsync(new NavigationPage(new ResetPasswordPage(DeepLinkValue)));
                            }
                            break;

                        // Any other first segment, for example "/other/x", makes Launcher open the
                        // full link outside the app.
                        default:
                            // Fallback
                            Launcher.OpenAsync(new Uri(uri.ToString()));
                            break;

                    }
                }

            }
           // Reached for every link, including those from other hosts or with no path segments.
           base.OnAppLinkRequestReceived(uri);
            
        }
    }
}
