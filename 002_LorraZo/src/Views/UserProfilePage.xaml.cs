/*
 * Edits the user's profile through a page whose fields are loaded from and saved to
 * Xamarin.Essentials Preferences. Each field is written back when it loses focus, and every such
 * write also sets the "UserProfilePreferencesToUpload" flag. When the page disappears and that
 * flag is set for a known UserId, the names and keys are pushed to the cloud User table, then to
 * the Customer rows when the role is Customer. Cell tap handlers only move focus to their editor,
 * so the Unfocused handlers do the saving.
 */
using System;
using LorraZo.Abstractions;
using LorraZo.Helpers;
using LorraZo.Models;
using Xamarin.Essentials;
using Xamarin.Forms.Xaml;
using Device = Xamarin.Forms.Device;
using MessagingCenter = Xamarin.Forms.MessagingCenter;

namespace LorraZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserProfilePage
    {
        /// <summary>
        /// Resolved once in the constructor and used only by OnDisappearing to get the User and
        /// Customer tables.
        /// </summary>
        ICloudService cloudService;

        public UserProfilePage()
        {
            this.InitializeComponent();
            cloudService = ServiceLocator.Instance.Resolve<ICloudService>();

            // Index 0 is a blank entry, so a stored title index of 0 means no title is chosen.
            this.UserProfileTitle.Items.Add("");
            this.UserProfileTitle.Items.Add(LorraZo.Resources.AppResources.UserDetailsPageTextItemMr);
            this.UserProfileTitle.Items.Add(LorraZo.Resources.AppResources.UserDetailsPageTextItemMs);

            //Titolo
            try
            {
                // If reading the stored index or applying it throws, the catch falls back to the
                // blank entry and marks the profile for upload.
                UserProfileTitle.SelectedIndex = Preferences.Get("UserProfileTitle", 0);
            }
            catch
            {
                Preferences.Set("UserProfileTitle", 0);
                Preferences.Set("UserProfilePreferencesToUpload", true);
                UserProfileTitle.SelectedIndex = 0;
            }

            //Data di nascita
            try
            {
                var DateOfBirth = Preferences.Get("UserProfileDateOfBird", "");

                // An empty string means no date was saved as text, so the DateTime overload of
                // Preferences.Get is tried for the same key instead.
                if (DateOfBirth == "")
                    UserProfileDateOfBirth.Date = Preferences.Get("UserProfileDateOfBird", new DateTime());
                else
                {
                    // The text comes from Date.ToString() in the Unfocused handler below, so
                    // parsing relies on the same culture in both places.
                    UserProfileDateOfBirth.Date = DateTime.Parse(DateOfBirth);
                }

                // Allows birth dates back to January 1 of the year 120 years before the current
                // one; for a current year Y that is 1/1/(Y-120).
                UserProfileDateOfBirth.MinimumDate = new DateTime(DateTime.Now.Year - 120, 1, 1);
            }
            catch
            {
                Preferences.Set("UserProfileDateOfBird", new DateTime());
                Preferences.Set("UserProfilePreferencesToUpload", true);
                UserProfileDateOfBirth.Date = new DateTime();
            }

            // The picker is hidden when the date's year is exactly 1900.
            UserProfileDateOfBirth.IsVisible = UserProfileDateOfBirth.Date.Year != 1900;

            UserProfileFirstName.Text = Preferences.Get("UserProfileFirstName", "");
            UserProfileLastName.Text = Preferences.Get("UserProfileLastName", "");

            UserProfileMobileNumber.Text = Preferences.Get("UserProfileMobileNumber", "");

        }

        protected async override void OnDisappearing()
        {
            base.OnDisappearing();
            // Sent before any await, so listeners refresh the displayed full name even when no
            // upload happens.
            MessagingCenter.Send(this, "UpdateUserProfileFullName");
            var UserTable = await cloudService.GetTableAsync<User>();
            var UserId = Preferences.Get("UserId", "");
            // Uploading needs both a stored UserId and a pending change; otherwise nothing is
            // sent.
            if (UserId != "" && Preferences.Get("UserProfilePreferencesToUpload", false))
            {
                try
                {
                    if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                    {
                        // Skipped entirely without internet, in which case the flag stays set.
                        var User = await UserTable.ReadItemOnlineAsync(UserId);

                        User.MemberId = Preferences.Get("MemberId", "");
                        User.MobileKey = Preferences.Get("MobileKey", "");
                        User.FiscalCode = Preferences.Get("UserProfileFiscalCode", "");
                        User.Firstname = Preferences.Get("UserProfileFirstName", "");
                        User.Lastname = Preferences.Get("UserProfileLastName", "");
                        // Built from the stored names rather than the editors; first "A" and last
                        // "" give "A " with a trailing space.
                        User.Fullname = Preferences.Get("UserProfileFirstName", "") + " " + Preferences.Get("UserProfileLastName", "");

                        await UserTable.UpdateItemOnlineAsync(User);
                        // Cleared only once the user row is written. Offline, or on any exception,
                        // the flag stays set, so the next start or page close uploads the profile.
                        Preferences.Set("UserProfilePreferencesToUpload", false);
                    }


                    // Runs whether or not the online user update ran, and inside the same try, so
                    // a failure here also keeps the flag set.
                    if (Preferences.Get("Role", "") == RoleType.Customer)
                    {
                        var CustomerTable = await cloudService.GetTableAsync<Customer>();
                        var Customers = await CustomerTable.ReadAllItemsAsync();
                        // Every Customer row returned gets the same first, last and full name.
                        foreach (var c in Customers)
                        {
                            c.Firstname = Preferences.Get("UserProfileFirstName", "");
                            c.Lastname = Preferences.Get("UserProfileLastName", "");
                            c.Fullname = Preferences.Get("UserProfileFirstName", "") + " " + Preferences.Get("UserProfileLastName", "");
                            await CustomerTable.UpsertItemAsync(c);
                        }
                    }
                }
                catch (Exception)
                {
                    // Any failure, online or in the Customer loop, leaves the profile marked for a
                    // later upload.
                    Preferences.Set("UserProfilePreferencesToUpload", true);
                }
            }
        }

        void UserProfileDateOfBirth_Unfocused(object sender, Xamarin.Forms.FocusEventArgs e)
        {
            // Saved as text and read back by DateTime.Parse in the constructor.
            Preferences.Set("UserProfileDateOfBird", UserProfileDateOfBirth.Date.ToString());
            Preferences.Set("UserProfilePreferencesToUpload", true);
            UserProfileDateOfBirth.IsVisible = UserProfileDateOfBirth.Date.Year != 1900;
        }

        void UserProfileTitle_Unfocused(object sender, Xamarin.Forms.FocusEventArgs e)
        {
            Preferences.Set("UserProfileTitle", UserProfileTitle.SelectedIndex);
            Preferences.Set("UserProfilePreferencesToUpload", true);
        }

        void CellDatePicker_Tapped(object sender, EventArgs e)
        {
            UserProfileDateOfBirth.Focus();
        }

        void CellTitlePicker_Tapped(object sender, EventArgs e)
        {
            UserProfileTitle.Focus();
        }

        void UserProfileFirstName_Unfocused(object sender, Xamarin.Forms.FocusEventArgs e)
        {
            Preferences.Set("UserProfileFirstName", UserProfileFirstName.Text);
            Preferences.Set("UserProfilePreferencesToUpload", true);
            // Lets listeners show the new full name at once, without waiting for the page to
            // close.
            MessagingCenter.Send(this, "UpdateUserProfileFullName");
        }

        void CellUserProfileFirstName_Tapped(object sender, EventArgs e)
        {
            UserProfileFirstName.Focus();
        }

        void CellUserProfileLastName_Tapped(object sender, EventArgs e)
        {
            UserProfileLastName.Focus();
        }

        void UserProfileLastName_Unfocused(object sender, Xamarin.Forms.FocusEventArgs e)
        {
            Preferences.Set("UserProfileLastName", UserProfileLastName.Text);
            Preferences.Set("UserProfilePreferencesToUpload", true);
            MessagingCenter.Send(this, "UpdateUserProfileFullName");
        }

        void UserProfileMobileNumber_Unfocused(object sender, Xamarin.Forms.FocusEventArgs e)
        {
            Preferences.Set("UserProfileMobileNumber", UserProfileMobileNumber.Text);
            Preferences.Set("UserProfilePreferencesToUpload", true);
        }

        void CellUserProfileMobileNumber_Tapped(object sender, EventArgs e)
        {
            UserProfileMobileNumber.Focus();
        }

    }
}
