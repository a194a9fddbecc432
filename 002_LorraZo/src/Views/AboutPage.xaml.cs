/*
 * Shows the app version and opens the terms, privacy or credits page on tap, with one shared flag
 * stopping rapid taps from pushing extra pages.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LorraZo.Resources;

namespace LorraZo.Views {
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class AboutPage : ContentPage {

        /// <summary>
        /// Shared by all three tap handlers: true while a push is awaited, so any tap in that time
        /// returns at once.
        /// </summary>
        bool _userTapped;

        public AboutPage() {
            InitializeComponent();
            lblVersion.Text      = AppResources.AboutPageLabelVersion + ": " + App.CurrentAppVersion;
        }

        async void ItemTerms_Tapped(object sender, EventArgs e) {
            if (_userTapped) {
                return;
            }
            _userTapped = true;
            await Navigation.PushAsync(new TermsOfServicePage());
            // Cleared once the push completes, letting the next tap navigate again.
            _userTapped = false;
        }

        async void ItemPrivacy_Tapped(object sender, EventArgs e) {
            if (_userTapped) {
                return;
            }
            _userTapped = true;
            await Navigation.PushAsync(new PrivacyPolicyPage());
            _userTapped = false;
        }

        async void ItemCredits_Tapped(object sender, EventArgs e) {
            if (_userTapped) {
                return;
            }
            _userTapped = true;
            await Navigation.PushAsync(new CreditsPage());
            _userTapped = false;
        }
    }
}
