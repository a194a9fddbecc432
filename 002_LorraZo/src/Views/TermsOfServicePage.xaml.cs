/*
 * Shows the terms of service in a web view, keeping the page hidden behind a loading indicator
 * until it loads and offering a close toolbar button only when opened modally.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LorraZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TermsOfServicePage : ContentPage
    {
        public TermsOfServicePage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // A non-empty modal stack is read as modal presentation; otherwise the close item is
            // removed because there is no modal to dismiss.
            if (Navigation.ModalStack.Count > 0)
                ToolBarClose.IconImageSource = "close.png";
            else
                ToolbarItems.Remove(ToolBarClose);
        }

        async void BtnClose_Clicked(object sender, EventArgs e) => await Navigation.PopModalAsync();

        void WebView_Navigating(object sender, WebNavigatingEventArgs e) => Loading.IsRunning = true;

        void WebView_Navigated(object sender, WebNavigatedEventArgs e)
        {
            // Once navigation completes, the indicator is hidden and the web view is revealed.
            Loading.IsVisible = false;
            Loading.IsRunning = false;
            WebPage.IsVisible = true;
        }
    }
}
