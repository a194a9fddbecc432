/*
 * Sets the status bar colour and whether system bar icons are drawn light or dark, for the
 * IStatusBarStyleManager dependency. Each public method does nothing below Android 6.0 (API 23).
 * Otherwise it queues its work on the main thread, prepares the window through GetCurrentWindow,
 * replaces the decor view's visibility flags and picks a colour. The colour depends on the theme
 * reported by the IEnvironment service, which is Environment_Android here.
 */
using Android.Graphics;
using Android.Views;
using Plugin.CurrentActivity;
using LorraZo.Services;
using Xamarin.Forms;

[assembly: Dependency(typeof(LorraZo.Droid.Effects.StatusBarStyleManager))]
namespace LorraZo.Droid.Effects
{
    public class StatusBarStyleManager : Extensions.IStatusBarStyleManager
    {
        public void SetLightContent()
        {
            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.M)
            {
                Device.BeginInvokeOnMainThread(() => {
                    Window window = GetCurrentWindow();
                    
                    // Assigning instead of OR-ing replaces every earlier visibility flag, so
                    // LightStatusBar is cleared and the status bar icons are drawn light.
                    window.DecorView.SystemUiVisibility = (StatusBarVisibility)SystemUiFlags.LightNavigationBar;
                    if ( Xamarin.Forms.DependencyService.Get<IEnvironment>().GetOperatingSystemTheme() == Theme.Light)
                    {
                        window.SetStatusBarColor(Android.Graphics.Color.ParseColor(App.PrimaryColor));
                    }
                    else
                    {
                        window.SetStatusBarColor(Android.Graphics.Color.ParseColor("#000000"));
                    }
                });
            }
        }

        public void SetDarkContent()
        {
            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.M)
            {
                Device.BeginInvokeOnMainThread(() => {
                    Window window = GetCurrentWindow();
                    // LightStatusBar alone draws the status bar icons dark; the navigation bar's stay light.
                    window.DecorView.SystemUiVisibility = (StatusBarVisibility)SystemUiFlags.LightStatusBar;
                    window.SetStatusBarColor(Android.Graphics.Color.DarkCyan);
                });
            }
        }

        /// <summary>
        /// Clears TranslucentStatus and adds DrawsSystemBarBackgrounds, because SetStatusBarColor
        /// has no visible effect while the status bar is translucent or the window does not draw
        /// the system bar backgrounds.
        /// </summary>
        Window GetCurrentWindow()
        {
            var window = CrossCurrentActivity.Current.Activity.Window;
            window.ClearFlags(WindowManagerFlags.TranslucentStatus);
            window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);
            return window;
        }

        public void SetDefaultContent()
        {
            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.M)
            {
                Device.BeginInvokeOnMainThread(() => {
                    Window window = GetCurrentWindow();
                    
                    // Dark icons on both bars with a stable layout; the dark-theme branch below
                    // overwrites this with LightNavigationBar alone, so the status bar icons turn
                    // light on the black bar.
                    window.DecorView.SystemUiVisibility = (StatusBarVisibility)SystemUiFlags.LayoutStable |
                            (StatusBarVisibility)SystemUiFlags.LightStatusBar |
                            (StatusBarVisibility)SystemUiFlags.LightNavigationBar;

                    if (Xamarin.Forms.DependencyService.Get<IEnvironment>().GetOperatingSystemTheme() == Theme.Light)
                    {
                        window.SetStatusBarColor(Android.Graphics.Color.ParseColor(App.NavigationBarBackgroundColor));
                    }
                    else
                    {
                        window.DecorView.SystemUiVisibility = (StatusBarVisibility)SystemUiFlags.LightNavigationBar;
                        window.SetStatusBarColor(Android.Graphics.Color.ParseColor("#000000"));
                    }
                });
            }
        }
    }
}
