/*
 * Toggles full-screen mode on the current activity's window for the IStatusBar dependency.
 * HideStatusBar saves the window flags and adds Fullscreen, and ShowStatusBar writes the saved
 * flags back. Both queue their work on the main thread, and ShowStatusBar relies on an earlier
 * HideStatusBar having filled _originalFlags.
 */
using Android.Views;
using Plugin.CurrentActivity;
using Xamarin.Essentials;
using Xamarin.Forms;

[assembly: Dependency(typeof(LorraZo.Droid.Effects.StatusBarImplementation))]
namespace LorraZo.Droid.Effects
{
    public class StatusBarImplementation : Extensions.IStatusBar
    {
        private WindowManagerFlags _originalFlags;

        public void HideStatusBar()
        {
            Device.BeginInvokeOnMainThread(() => {
                var activity = (Android.App.Activity)Xamarin.Forms.Forms.Context;
                var winParams = activity.Window.Attributes;
                _originalFlags = winParams.Flags;
                winParams.Flags |= WindowManagerFlags.Fullscreen;
                // The changed attributes must be assigned back to Window.Attributes before the new
                // flags take effect.
                activity.Window.Attributes = winParams;
            });
        }

        public void ShowStatusBar()
        {
            Device.BeginInvokeOnMainThread(() => {
                var activity = (Android.App.Activity)Xamarin.Forms.Forms.Context;
                var winParams = activity.Window.Attributes;
                winParams.Flags = _originalFlags;
                activity.Window.Attributes = winParams;
            });
        }
    }
}
