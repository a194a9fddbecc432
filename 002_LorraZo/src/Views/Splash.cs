/*
 * Shows a centred logo and a sync message, then on each appearance decides which page becomes the
 * app's main page. It first extracts the bundled database archive if needed and, on the first
 * launch of a new version, deletes the sync database and recreates the news table. It then tries
 * to log in and requires a stored UserId and Role. If any of these is missing, it logs out and
 * opens the login page. Otherwise it syncs the offline cache when internet is available and opens
 * AppShell, falling back to logout and the login page if that step throws.
 */
using System;
using System.IO;
using LorraZo.Abstractions;
using LorraZo.Extensions;
using LorraZo.Helpers;
using LorraZo.Models;
using LorraZo.Services;
using Microsoft.AppCenter.Crashes;
using SQLite;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LorraZo.Views
{
    public class Splash : ContentPage
    {
        private Image splashImage;
        private Label labelWait;

        public static bool IsUserLoggedIn { get; set; }
        /// <summary>
        /// Archive in the cache folder that holds the database at App.dbNistPath; it is read only
        /// when that database file is missing.
        /// </summary>
        static string dbZipPath = Path.Combine(FileSystem.CacheDirectory, "nist.zip");
        public Splash()
        {
            // The connection is opened here, before OnAppearing runs, because OnAppearing drops
            // and recreates a table through App.db.
            App.db = new SQLiteConnection(App.dbPath, true);
            NavigationPage.SetHasNavigationBar(this, false);
            DependencyService.Get<IStatusBar>().HideStatusBar();

            AbsoluteLayout mainLayout = new AbsoluteLayout();

            splashImage = new Image
            {
                Source = "splash_logo.png",
                WidthRequest = 100,
                HeightRequest = 100
            };

            labelWait = new Label
            {
                Text = LorraZo.Resources.AppResources.GeneralLabelSynchronization,
                TextColor = Color.FromHex(App.SecondaryColor),
                BackgroundColor = Color.Transparent
            };

            AbsoluteLayout.SetLayoutFlags(splashImage, AbsoluteLayoutFlags.PositionProportional);
            // With PositionProportional, x and y 0.5 centre the image; the label's y of 0.7 puts
            // it below the centre.
            AbsoluteLayout.SetLayoutBounds(splashImage, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutFlags(labelWait, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(labelWait, new Rectangle(0.5, 0.7, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

            mainLayout.Children.Add(splashImage);
            mainLayout.Children.Add(labelWait);

            BackgroundColor = Color.FromHex(App.PrimaryColor);

            Content = mainLayout;
        }

        /// <summary>
        /// Each path through this method ends by replacing Application.Current.MainPage, so the
        /// splash is normally left behind after one pass.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            VersionTracking.Track();
            App.CurrentAppVersion = VersionTracking.CurrentVersion;

            var cloudService = ServiceLocator.Instance.Resolve<ICloudService>();

            // Extraction runs once: after it, the database file exists and this branch is skipped.
            if (!File.Exists(App.dbNistPath) && File.Exists(dbZipPath))
            {
                System.IO.Compression.ZipFile.ExtractToDirectory(dbZipPath, FileSystem.AppDataDirectory);
            }


            // On a version change, the sync database is removed and the news table is emptied by
            // being dropped and recreated.
            if (VersionTracking.IsFirstLaunchForCurrentVersion || VersionTracking.IsFirstLaunchEver)
            {
                if (File.Exists(App.dbPathsync))
                {
                    File.Delete(App.dbPathsync);
                }

                App.db.DropTable<NewsListTable>();
                App.db.CreateTable<NewsListTable>();

            }
            // In demo mode, tenant settings come from stored preferences. MainName keeps its
            // current value if none is stored, and the others become empty.
            if (App.IsDemo)
            {
                App.MainName = Preferences.Get("NameTenant", App.MainName);
                App.ApiIoKey = Preferences.Get("ApiIoKey", "");
                App.CdPortal = Preferences.Get("CdPortal", "");
                App.CodiceIPA = Preferences.Get("CIpa", "");
                App.ImageTenant = Preferences.Get("ImageTenant", "");
                App.GPortal = Preferences.Get("GPortal", "");

            }

            try
            {
                var loginResult = await cloudService.LoginAsync();
                // A null login result and a thrown exception both count as not logged in; only the
                // exception is reported to Crashes.
                if (loginResult == null)
                {
                    IsUserLoggedIn = false;
                }
                else
                {
                    IsUserLoggedIn = true;
                }
            }
            catch (Exception ex)
            {
                IsUserLoggedIn = false;
                Crashes.TrackError(ex, new System.Collections.Generic.Dictionary<string, string> {
                        {
                                            "Event",
                                                    "Splash"
                        },
                        {
                                            "Sub-event",
                                                    "LoginAsync"
                        }
                                    });
            }

            // A missing UserId overrides a successful login result.
            if (String.IsNullOrWhiteSpace(Preferences.Get("UserId", "")))
            {
                IsUserLoggedIn = false;
            }
            // A blank Role also forces logout, so both preferences must be set to reach AppShell.
            if (!IsUserLoggedIn || Preferences.Get("Role", "") == "")
            {
                await cloudService.LogoutAsync();

                Application.Current.MainPage = new NavigationPage(new LoginPage());
            }
            else
            {

                try
                {
                    // Without internet the sync is skipped and AppShell opens with the data
                    // already cached.
                    if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                    {
                        await cloudService.SyncOfflineCacheAsync("");

                        // This flag is set only after a sync that did not throw.
                        Preferences.Set("NewsTableToDowload", true);

                    }

                    Application.Current.MainPage = new AppShell();
                }
                catch (Exception ex)
                {
                    // Any failure in the sync or in building AppShell logs the user out and
                    // returns to the login page.
                    Crashes.TrackError(ex, new System.Collections.Generic.Dictionary<string, string> {
                        {
                                            "UserId",
                                                    Preferences.Get("UserId" ,"")

                        },
                        {
                                            "Event",
                                                    "Splash"
                        },
                        {
                                            "Sub-event",
                                                    "SyncOfflineCacheAsync"
                        }
                                    });

                    await cloudService.LogoutAsync();

                    Application.Current.MainPage = new NavigationPage(new LoginPage());
                }

            }

            return;
        }
    }
}
