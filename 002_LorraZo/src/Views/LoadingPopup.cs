/*
 * Loading popup page that shows exactly one of two indicators, chosen by platform, and swallows
 * the back button.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Rg.Plugins.Popup.Pages;

namespace LorraZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoadingPopup : PopupPage
    {
        public LoadingPopup()
        {
            InitializeComponent();

            // droid is shown on Android and ios everywhere else.
            droid.IsVisible = Device.RuntimePlatform == "Android";
            ios.IsVisible = !droid.IsVisible;
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the press as handled, so the popup stays open.
            return true;
        }
    }
}
