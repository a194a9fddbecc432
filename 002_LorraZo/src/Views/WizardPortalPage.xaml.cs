/*
 * Shows a three-step carousel of portal pages built from localized resources, and reveals a
 * confirmation area only on the last step. Closing the page dismisses it as a modal page, opens
 * the portal login address in an external app and records that the intro was shown. The page is
 * its own binding context, so the XAML reads the Wizards collection. Leaving the page restores the
 * default status bar style and visibility through platform services.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using LorraZo.Extensions;
using LorraZo.Helpers;
using LorraZo.Resources;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LorraZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WizardPortalPage : ContentPage
    {
        [SuppressMessage("ReSharper", "InconsistentNaming")]
        ObservableCollection<WizardPortal> wizards;

        public ObservableCollection<WizardPortal> Wizards
        {
            // Creates an empty collection on first read, so bindings never get null.
            get => wizards ?? (wizards = new ObservableCollection<WizardPortal>());
            set
            {
                if (wizards != value)
                {
                    wizards = value;
                }
            }
        }

        public WizardPortalPage()
        {
            InitializeComponent();

            // The collection is filled before the binding context is set, so the first binding
            // sees all three items.
            wizards = new ObservableCollection<WizardPortal>();

            wizards.Add(new WizardPortal
            {
                Title = AppResources.Wizard01PortalTitle,
                ImagePath = "wizard01P",
                Description = AppResources.Wizard01PortalTitleSub,
            });

            wizards.Add(new WizardPortal
            {
                Title = AppResources.Wizard02PortalTitle,
                ImagePath = "wizard02P",
                Description = AppResources.Wizard02PortalTitleSub,
            });

            wizards.Add(new WizardPortal
            {
                Title = AppResources.Wizard03PortalTitle,
                ImagePath = "wizard03P",
                Description = AppResources.Wizard03PortalTitleSub,
            });

            BindingContext = this;
        }

        private void WizardCarousel_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {
            // Index 2 is the third and last item. A null or unlisted item gives -1, which hides
            // the area.
            if (Wizards.IndexOf(e.CurrentItem as WizardPortal) == 2)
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
            DependencyService.Get<IStatusBarStyleManager>().SetDefaultContent();
            DependencyService.Get<IStatusBar>().ShowStatusBar();
        }

        async void BtnClose_Clicked(System.Object sender, System.EventArgs e)
        {
            await Navigation.PopModalAsync(); 
            // If this call throws, the preference below is never written.
            await Launcher.OpenAsync(new Uri(App.CdPortal + "/loginspid/"));
            // The flag is stored as the string "true", so code that reads it must compare it as a
            // string.
            Preferences.Set("AppIsPortalShowed", "true");
        }
    }
}
