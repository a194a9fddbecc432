/*
 * Shows a three-slide onboarding carousel whose third slide and button text depend on
 * App.IsAppIOInstalled and on whether a "UserProfileFiscalCode" preference is stored. The
 * constructor fills the collection, then binds the page to itself. Moving through the carousel
 * shows the confirm area only on the third slide. The button closes the modal, opens
 * App.AppIOStore when the app is missing, and records that the banner was shown.
 */
using System;
using System.Collections.ObjectModel;
using LorraZo.Extensions;
using LorraZo.Resources;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LorraZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WizardIOPage : ContentPage
    {
        ObservableCollection<Wizard> wizards;
        public ObservableCollection<Wizard> Wizards
        {
            // Creates an empty collection on first read, so a binding never gets null.
            get => wizards ?? (wizards = new ObservableCollection<Wizard>());
            set
            {
                if (wizards != value)
                    wizards = value;
            }
        }
        public WizardIOPage()
        {
            InitializeComponent();
            wizards = new ObservableCollection<Wizard>();
            // Each branch below adds exactly one more slide, so the list always holds three items
            // and index 2 is the last one.
            wizards.Add(new Wizard { Title = AppResources.Wizard01Title, ImagePath = "wizard01", Description = AppResources.Wizard01Sub });
            wizards.Add(new Wizard { Title = AppResources.Wizard02Title, ImagePath = "wizard02", Description = AppResources.Wizard02Sub });
            if (!App.IsAppIOInstalled)
            {
                wizards.Add(new Wizard { Title = AppResources.Wizard03DownTitle, ImagePath = "wizard03", Description = AppResources.Wizard03DownSub });
                BtnDownloadIO.Text = AppResources.GeneralActionDownload;
            }
            else
            {
                BtnDownloadIO.Text = AppResources.GeneralActionClose;
                // A stored value of only whitespace counts as missing and gets the same slide as
                // no value.
                if (string.IsNullOrWhiteSpace(Preferences.Get("UserProfileFiscalCode", "")))
                {
                    wizards.Add(new Wizard { Title = AppResources.Wizard03CFTitle, ImagePath = "wizard03", Description = AppResources.Wizard03CFSub });
                }
                else
                {
                    wizards.Add(new Wizard { Title = AppResources.Wizard03CFTitleOk, ImagePath = "wizard03", Description = AppResources.Wizard03CFSubOk });
                }
            }
            // Set after the list is filled, so XAML bindings to Wizards see all three slides.
            BindingContext = this;
        }
        private void WizardCarousel_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {
            // IndexOf returns -1 for an item not in the list, which hides the confirm area.
            if (Wizards.IndexOf((Wizard)e.CurrentItem) == 2)
            {
                ConfirmArea.IsVisible = true;
            }
            else
            {
                ConfirmArea.IsVisible = false;
            }
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            DependencyService.Get<IStatusBar>().ShowStatusBar();
        }
        async void BtnDownloadIO_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
            if (!App.IsAppIOInstalled)
            {
                await Launcher.OpenAsync(new Uri(App.AppIOStore));
            }
            // Stored as the string "true" on both paths, after the modal is popped.
            Preferences.Set("AppIOBannerShowed", "true");
        }
    }
}
