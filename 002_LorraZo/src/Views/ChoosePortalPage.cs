/*
 * Page where the tenant's code, name, portal addresses, image and API key are edited in text
 * fields prefilled from App's static fields. Confirming writes each trimmed value both to its App
 * field and to the Preferences key of the same setting, then closes the page. Because confirm
 * calls PopModalAsync, the page must have been pushed modally.
 */
using System;
using LorraZo.Resources;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace LorraZo.Views
{
    /// <summary>
    /// Demo only: the tenant the demo runs as, kept in the Preferences that Splash reads back.
    /// </summary>
    public class ChoosePortalPage : ContentPage
    {
        /// <summary>
        /// Kept as fields so the click handler can read what was typed.
        /// </summary>
        Entry cIpa, nameTenant, cdPortal, gPortal, imageTenant, apiIoKey;

        public ChoosePortalPage()
        {
            Title = AppResources.ChoosePortalPageTitle;

            // Application.Current.Resources must hold a Style keyed btnStyle, or this lookup
            // throws KeyNotFoundException.
            var btnConfirm = new Button { Text = AppResources.GeneralActionConfirm, Style = (Style)Application.Current.Resources["btnStyle"] };
            btnConfirm.Clicked += BtnConfirm_Clicked;

            Content = new ScrollView
            {
                Content = new StackLayout
                {
                    Padding = new Thickness(20, 40, 20, 20),
                    Children =
                    {
                        new Label { Text = Title, FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)) },
                        (cIpa = new Entry { Placeholder = "CIpa", Text = App.CodiceIPA }),
                        (nameTenant = new Entry { Placeholder = "NameTenant", Text = App.MainName }),
                        (cdPortal = new Entry { Placeholder = "CdPortal", Text = App.CdPortal, Keyboard = Keyboard.Url }),
                        (gPortal = new Entry { Placeholder = "GPortal", Text = App.GPortal }),
                        (imageTenant = new Entry { Placeholder = "ImageTenant", Text = App.ImageTenant, Keyboard = Keyboard.Url }),
                        (apiIoKey = new Entry { Placeholder = "ApiIoKey", Text = App.ApiIoKey }),
                        btnConfirm
                    }
                }
            };
        }

        private async void BtnConfirm_Clicked(object sender, EventArgs e)
        {
            // Each line sets the App field and stores the same value. A cleared field is saved as
            // an empty string, not null, and for example "  12 " becomes "12".
            Preferences.Set("CIpa", App.CodiceIPA = cIpa.Text?.Trim() ?? "");
            Preferences.Set("NameTenant", App.MainName = nameTenant.Text?.Trim() ?? "");
            Preferences.Set("CdPortal", App.CdPortal = cdPortal.Text?.Trim() ?? "");
            Preferences.Set("GPortal", App.GPortal = gPortal.Text?.Trim() ?? "");
            Preferences.Set("ImageTenant", App.ImageTenant = imageTenant.Text?.Trim() ?? "");
            Preferences.Set("ApiIoKey", App.ApiIoKey = apiIoKey.Text?.Trim() ?? "");

            await Navigation.PopModalAsync();
        }
    }
}
