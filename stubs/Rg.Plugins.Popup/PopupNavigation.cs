// Stand-in for the Rg.Plugins.Popup package (not served here): only the members LorraZo calls.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Services
{
    public class PopupNavigation
    {
        public static PopupNavigation Instance { get; } = new PopupNavigation();

        readonly List<PopupPage> popupStack = new List<PopupPage>();

        /// <summary>
        /// The popups shown over the current page, bottom first (device hook: the last one is on top).
        /// </summary>
        public IReadOnlyList<PopupPage> PopupStack => popupStack;

        public Task PushAsync(PopupPage page, bool animate = true)
        {
            if (popupStack.Contains(page))
                throw new InvalidOperationException("The popup is already shown.");

            popupStack.Add(page);
            // Parented to the main page, as the package's Android part does: App.xaml resources resolve, and the popup's
            // Navigation is the main page's.
            page.Parent = Application.Current.MainPage;
            page.SendAppearing();
            return Task.CompletedTask;
        }

        public Task PopAsync(bool animate = true)
        {
            if (popupStack.Count == 0)
                throw new InvalidOperationException("No popup is shown.");

            return RemovePageAsync(popupStack[popupStack.Count - 1], animate);
        }

        public Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            if (popupStack.Remove(page))
            {
                page.SendDisappearing();
                page.Parent = null;
            }
            return Task.CompletedTask;
        }
    }
}
