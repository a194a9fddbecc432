// Stand-in for the Rg.Plugins.Popup package (not served here): only the members LorraZo calls.
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    /// <summary>
    /// A page shown over the current page while it is in PopupNavigation.Instance.PopupStack.
    /// </summary>
    public class PopupPage : ContentPage
    {
        public bool CloseWhenBackgroundIsClicked { get; set; } = true;

        public ScaleAnimation Animation { get; set; }

        public bool HasSystemPadding { get; set; }

        public PaddingSide SystemPaddingSides { get; set; } = PaddingSide.Left | PaddingSide.Top | PaddingSide.Right | PaddingSide.Bottom;

        // The device stand-in has no status or navigation bar, so there is nothing to pad.
        public Thickness SystemPadding => new Thickness(0);

        /// <summary>
        /// Back closes the popup unless a subclass returns true.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            PopupNavigation.Instance.RemovePageAsync(this);
            return true;
        }
    }
}
