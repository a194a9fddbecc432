/*
 * Shows a web page behind a loading spinner, with a close toolbar button only when the page is
 * presented modally. Navigating starts the spinner, and Navigated hides it and reveals the web
 * view.
 */
using System;
using Plugin.Multilingual;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LorraZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreditsPage : ContentPage
    {
        public CreditsPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // When not modal, the close item is removed rather than hidden, so it cannot trigger a
            // modal pop.
            if (Navigation.ModalStack.Count > 0) //Mi trovo in panel page modale
                ToolBarClose.IconImageSource = "close.png";
            else
                ToolbarItems.Remove(ToolBarClose);
        }

        async void BtnClose_Clicked(object sender, EventArgs e)
        {
            // Reachable only while the close item exists, which needs a non-empty modal stack.
            await Navigation.PopModalAsync();
        }

        private void WebView_Navigated(object sender, WebNavigatedEventArgs e)
        {
            Loading.IsRunning = false;
            Loading.IsVisible = false;
            WebPage.IsVisible = true;
        }

        private void WebView_Navigating(object sender, WebNavigatingEventArgs e)
        {
            Loading.IsRunning = true;
        }
    }
}
