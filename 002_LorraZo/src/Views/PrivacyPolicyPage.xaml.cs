/*
 * Loads the portal's /privacy_mobile path into a web view, keeping the view hidden behind a
 * loading indicator until a navigation completes. A close toolbar button is kept only when a modal
 * page is on the navigation stack, and it pops that modal.
 */
using LorraZo.Models;
using LorraZo.Services;
using System;
using System.Collections.Generic;
using System.Net.Http;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LorraZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrivacyPolicyPage : ContentPage
    {
        public PrivacyPolicyPage()
        {
            InitializeComponent();

            if (!String.IsNullOrWhiteSpace(App.CdPortal))
            {
                WebPage.Source = new Uri(new Uri(App.CdPortal), "/privacy_mobile").ToString();
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // With no modal page on the stack, the close button is removed so the toolbar offers
            // no pop.
            if (Navigation.ModalStack.Count > 0)
            {
                ToolBarClose.IconImageSource = "close.png";
            }
            else
            {
                ToolbarItems.Remove(ToolBarClose);
            }
        }

        async void BtnClose_Clicked(System.Object sender, System.EventArgs e)
        {
            await Navigation.PopModalAsync();
        }

        private void WebView_Navigated(object sender, WebNavigatedEventArgs e)
        {
            Loading.IsRunning = false;
            Loading.IsVisible = false;
            // The web view appears only once a navigation finishes, so no half-loaded content is
            // shown.
            WebPage.IsVisible = true;
        }

        private void WebView_Navigating(object sender, WebNavigatingEventArgs e)
        {
            Loading.IsRunning = true;
        }
    }
}
