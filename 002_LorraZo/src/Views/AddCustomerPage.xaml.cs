/*
 * A modal page for creating or editing one customer. The constructor fills the form from the given
 * customer, or blanks it for a new one. Save checks the input, uploads a local image file to Azure
 * Storage when there is one, and upserts a new Customer built from the fields through the cloud
 * table. Delete asks for confirmation before removing the record. Both actions share the
 * _userTapped flag so that repeated taps cannot run them twice at once.
 */
using System;
using System.IO;

using LorraZo.Abstractions;
using LorraZo.Extensions;
using LorraZo.Helpers;
using LorraZo.Models;
using LorraZo.Resources;

using Microsoft.AppCenter.Crashes;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace LorraZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddCustomerPage : ContentPage
    {
        #region "ATTRIBUTES"
        /// <summary>
        /// Re-entry guard shared by save and delete; it is set only after validation or
        /// confirmation passes and is cleared in finally.
        /// </summary>
        bool _userTapped;
        ICloudService cloudService;
        public Customer Item { get; set; }
        /// <summary>
        /// Holds a local file path before upload and the returned URL after it; for a new customer
        /// it stays empty.
        /// </summary>
        private string img = "";
        #endregion

        public AddCustomerPage(Customer item)
        {
            InitializeComponent();

            cloudService = ServiceLocator.Instance.Resolve<ICloudService>();

            if (item != null)
            {
                Item = item;
                entryCustomerName.Text = item.Fullname;
                entryCustomerEmail.Text = item.Email;
                entryCustomerPhone.Text = item.Phone;
                entryCustomerAddress.Text = item.Address;
                // Delete is enabled only for a customer that already has an Id, so a passed
                // customer without one is treated as new.
                BtnDelete.IsEnabled = item.Id != null;
            }
            else
            {
                // Item stays null here, so a later save sends a null Id.
                entryCustomerName.Text = "";
                entryCustomerEmail.Text = "";
                entryCustomerPhone.Text = "";
                entryCustomerAddress.Text = "";
                BtnDelete.IsEnabled = false;
            }
        }

        async void BtnSave_Clicked(object sender, EventArgs e)
        {
            if (_userTapped)
                return;

            if (string.IsNullOrWhiteSpace(entryCustomerName.Text))
            {
                await DisplayAlert(AppResources.GeneralDisplayAlertTitleAlert, AppResources.GeneralValidatorNameMandatory, AppResources.GeneralDisplayAlertBtnOK);
                return;
            }

            // Email is optional and is checked only when it is not blank; the trimmed text is
            // validated, but the raw text is what gets saved.
            if (!string.IsNullOrWhiteSpace(entryCustomerEmail.Text) && !Validator.IsValidEmail(entryCustomerEmail.Text.Trim()))
            {
                await DisplayAlert(AppResources.GeneralDisplayAlertTitleAlert, AppResources.GeneralValidatorEmailNotValid, AppResources.GeneralDisplayAlertBtnOK);
                return;
            }

            // The flag is set only after the alerts above, so a failed check does not lock the
            // buttons.
            _userTapped = true;

            try
            {
                string businessid = Preferences.Get("BusinessId", "");

                string id = null;

                if (Item != null)
                {
                    id = Item.Id;
                    img = Item.Image;
                }

                try
                {
                    // Only a path that exists on the device is uploaded, so a value that is
                    // already a URL is kept as it is; for example, /x/photo.jpg becomes the blob
                    // App.Istance + "/photo.jpg" in "platform".
                    if (!string.IsNullOrWhiteSpace(img))
                    {
                        if (File.Exists(img))
                        {
                            byte[] b = File.ReadAllBytes(img);
                            var url = await Services.AzureStorage.UploadFileAsync("platform", App.Istance + "/" + Path.GetFileName(img), new MemoryStream(b));
                            img = url;
                        }
                    }
                }
                catch (Exception s)
                {
                    // An upload failure is only logged, and the save goes on with the local path
                    // still in img.
                    Crashes.TrackError(s);
                }

                // A fresh object is built rather than changing Item, and DeviceId is always blank.
                Customer itemToSave = new Customer
                {
                    Id = id,
                    BusinessId = businessid,
                    Fullname = entryCustomerName.Text,
                    Email = entryCustomerEmail.Text,
                    Phone = entryCustomerPhone.Text,
                    Address = entryCustomerAddress.Text,
                    Image = img,
                    DeviceId = ""
                };

                var tableCloudService = await cloudService.GetTableAsync<Customer>();

                await tableCloudService.UpsertItemAsync(itemToSave);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                await DisplayAlert(AppResources.GeneralDisplayAlertTitleError, AppResources.GeneralDisplayErrorTryAgain, AppResources.GeneralDisplayAlertBtnOK);
            }
            finally
            {
                _userTapped = false;

                // The page is popped in finally, so the modal closes after a save, and after a
                // failed save once its error is told.
                await Navigation.PopModalAsync();
            }
        }

        async void BtnDelete_Clicked(object sender, EventArgs e)
        {
            if (_userTapped)
                return;

            // Confirmation comes before the flag is set, so a declined dialog leaves the buttons
            // usable.
            var userConfirm = await DisplayAlert(AppResources.GeneralDisplayAlertTitleInfo, AppResources.GeneralActionConfirmDeleteItem, AppResources.GeneralDisplayAlertBtnYes, AppResources.GeneralDisplayAlertBtnNo);

            if (!userConfirm)
                return;

            _userTapped = true;

            try
            {
                // If there is no Item, nothing is deleted, but the page still closes.
                if (Item != null)
                {
                    var tableCloudService = await cloudService.GetTableAsync<Customer>();

                    await tableCloudService.DeleteItemAsync(Item);
                }

                // The page closes only after a successful delete; on failure it stays open and
                // shows no alert.
                await Navigation.PopModalAsync();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
            finally
            {
                _userTapped = false;
            }
        }

        /// <summary>
        /// Closes without saving, as BtnClose_Clicked also does.
        /// </summary>
        async void Button_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }

        /// <summary>
        /// Each cell tap moves focus to its matching entry.
        /// </summary>
        private void CellCustomerName_Tapped(object sender, EventArgs e)
        {
            entryCustomerName.Focus();
        }

        private void CellCustomerEmail_Tapped(object sender, EventArgs e)
        {
            entryCustomerEmail.Focus();
        }

        private void CellCustomerPhone_Tapped(object sender, EventArgs e)
        {
            entryCustomerPhone.Focus();
        }

        private void CellCustomerAddress_Tapped(object sender, EventArgs e)
        {
            entryCustomerAddress.Focus();
        }

        async void BtnClose_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }
    }
}
