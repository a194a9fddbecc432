/*
 * Shows a form for viewing, creating or editing one Service, filling its controls from the passed
 * item or from defaults. Saving builds a new Service from the control values and upserts it
 * through the cloud service's table. Deleting asks for confirmation first and then removes the
 * item. After a save or delete attempt, the page shows a loading popup while it syncs the offline
 * cache, then closes the modal. In portal mode the inputs are disabled and the save button only
 * closes the page, while the _userTapped flag, shared by save and delete, ignores repeat taps
 * during a run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorraZo.Extensions;
using LorraZo.Helpers;
using LorraZo.Models;
using LorraZo.Resources;
using Microsoft.AppCenter.Crashes;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LorraZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ServiceDetailPage : ContentPage
    {
        public Service Item { get; set; }
        /// <summary>
        /// Set while a save or delete is running so that extra taps return at once. It is reset in
        /// each handler's finally block or when a delete is declined.
        /// </summary>
        bool _userTapped = false;
        LorraZo.Abstractions.ICloudService cloudService;

        /// <summary>
        /// Keys are the hex strings stored in Service.Color, and values are the names shown in the
        /// picker. The code relies on Keys and Values enumerating in the same order, so a picker
        /// index maps back to a key through IndexOf or ElementAt.
        /// </summary>
        public static Dictionary<string, string> colorDict = new Dictionary<string, string>()
        {
            { "#5C6BC0",AppResources.GeneralColordefault},
            { "#0000FF", AppResources.GeneralColorblue},
            { "#6495ED", AppResources.GeneralColorcornflowerblue},
            { "#DC143C", AppResources.GeneralColorcrimson},
            { "#00008B", AppResources.GeneralColordarkblue},
            { "#008B8B", AppResources.GeneralColordarkcyan},
            { "#006400", AppResources.GeneralColordarkgreen},
            { "#8B008B", AppResources.GeneralColordarkmagenta},
            { "#1E90FF", AppResources.GeneralColordodgerblue},
            { "#B22222", AppResources.GeneralColorfirebrick},
            { "#008000", AppResources.GeneralColorgreen},
            { "#4B0082", AppResources.GeneralColorindigo},
            { "#20B2AA", AppResources.GeneralColorlightseagreen},
            { "#87CEFA", AppResources.GeneralColorlightskyblue},
            { "#000080", AppResources.GeneralColornavy},
            { "#808000", AppResources.GeneralColorolive},
            { "#FFA500", AppResources.GeneralColororange},
            { "#FF0000", AppResources.GeneralColorred},
            { "#4169E1", AppResources.GeneralColorroyalblue},
            { "#2E8B57", AppResources.GeneralColorseagreen},
            { "#A0522D", AppResources.GeneralColorsienna},
            { "#4682B4", AppResources.GeneralColorsteelblue},
            { "#FF6347", AppResources.GeneralColortomato},
            { "#EE82EE", AppResources.GeneralColorviolet}
        };

        public ServiceDetailPage(Service item)
        {
            InitializeComponent();
            cloudService = ServiceLocator.Instance.Resolve<LorraZo.Abstractions.ICloudService>();
            lblInfoPortal.Text = AppResources.GeneralLabelInfoPortal;

            // Adding the values in enumeration order makes picker index n correspond to the nth
            // key of colorDict.
            foreach (var color in colorDict.Values)
            {
                colorpicker.Items.Add(color);
            }
            if (item != null)
            {
                Item = item;

                entryServiceName.Text = item.ServiceName;
                stepperCapacity.Value = item.Capacity;
                LblStepper.Text = stepperCapacity.Value.ToString();
                try
                {

                    // For example, "#FF0000" is the 18th key, so the picker selects index 17. A
                    // colour that is not a key gives IndexOf -1, which leaves nothing selected. If
                    // any of these steps throws, the catch falls back to the first entry and the
                    // app's primary colour.
                    colorpicker.SelectedIndex = colorDict.Keys.ToList().IndexOf(Item.Color);
                    colorpicker.BackgroundColor = Color.FromHex(Item.Color);
                    colorpicker.TextColor = Color.White;
                }
                catch
                {
                    colorpicker.SelectedIndex = 0;
                    colorpicker.BackgroundColor = Color.FromHex(App.PrimaryColor);
                    colorpicker.TextColor = Color.White;
                }
                try
                {
                    // Duration is stored in minutes, so a value of 90 shows as 1:30. If this
                    // throws, the picker falls back to 30 minutes.
                    timepickerDuration.Time = TimeSpan.FromMinutes(item.Duration);
                }
                catch
                {
                    timepickerDuration.Time = TimeSpan.FromMinutes(30);
                }
                // Delete is only enabled for an existing item; a new service has nothing to
                // remove.
                BtnDelete.IsEnabled = true;
            }
            else
            {
                entryServiceName.Text = "";
                stepperCapacity.Value = 1;
                LblStepper.Text = stepperCapacity.Value.ToString();
                colorpicker.SelectedIndex = 0;
                colorpicker.BackgroundColor = Color.FromHex(App.PrimaryColor);
                colorpicker.TextColor = Color.White;
                timepickerDuration.Time = TimeSpan.FromMinutes(30);
                BtnDelete.IsEnabled = false;
            }

            // Portal mode makes the page read-only: it disables or hides every input and turns
            // Save into a Close button.
            if (App.IsPortal)
            {
                entryServiceName.IsEnabled = false;
                stepperCapacity.IsEnabled = false;
                LblStepper.IsEnabled = false;
                stepperCapacity.IsVisible = false;
                BtnDelete.IsVisible = false;
                CellColor.View.IsVisible = false;
                // A transparent text colour hides the colour section header while the section
                // still occupies its place.
                CellColorSection.TextColor = Color.Transparent;
                lblInfoPortal.IsVisible = true;
                colorpicker.IsEnabled = false;
                timepickerDuration.IsEnabled = false;
                BtnDelete.IsEnabled = false;
                BtnSave.Text = AppResources.GeneralActionClose;
            }
        }

        /// <summary>
        /// In portal mode this only closes the page. Otherwise it validates the name, saves, syncs
        /// and closes.
        /// </summary>
        private async void BtnSave_Clicked(object sender, EventArgs e)
        {
            if (App.IsPortal)
            {
                await Navigation.PopModalAsync();
                return;
            }
            if (string.IsNullOrWhiteSpace(entryServiceName.Text))
            {
                await DisplayAlert(AppResources.GeneralDisplayAlertTitleAlert, AppResources.GeneralValidatorNameMandatory, AppResources.GeneralDisplayAlertBtnOK);
                return;
            }

            // The guard comes after validation, so a missing name returns without ever setting the
            // flag.
            if (_userTapped)
                return;
            _userTapped = true;
            try
            {
                try
                {
                    string businessId = Preferences.Get("BusinessId", "");
                    // A new service keeps a null Id, while an edited one reuses Item.Id so the
                    // upsert targets the existing record.
                    string Id = null;
                    if (Item != null)
                        Id = Item.Id;
                    // The colour is read from the picker's background, which the constructor and
                    // colorpicker_Unfocused set from the selected key.
                    var ColorHexString = LorraZo.Helpers.Validator.GetHexString(colorpicker.BackgroundColor);
                    Service itemToSave = new Service()
                    {
                        Id = Id,
                        BusinessId = businessId,
                        ServiceName = entryServiceName.Text,
                        Capacity = (int)stepperCapacity.Value,
                        Color = ColorHexString,
                        Duration = (int)timepickerDuration.Time.TotalMinutes
                    };
                    var table = await cloudService.GetTableAsync<Service>();
                    await table.UpsertItemAsync(itemToSave);
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                    await DisplayAlert(AppResources.GeneralDisplayAlertTitleError, AppResources.GeneralDisplayErrorTryAgain, AppResources.GeneralDisplayAlertBtnOK);
                }
            }
            finally
            {
                // The finally block runs even after a failed save. The error alert is shown first,
                // and then the page still syncs and closes.
                _userTapped = false;
                await Navigation.PushPopupAsync(loadingPage);
                try
                {
                    await cloudService.SyncOfflineCacheAsync();
                }
                catch { }
                await Navigation.RemovePopupPageAsync(loadingPage);
                await Navigation.PopModalAsync();
            }
        }

        /// <summary>
        /// A single popup instance is shared by the save and delete paths, and each path pushes it
        /// and then removes it.
        /// </summary>
        LoadingPopup loadingPage = new LoadingPopup();

        private async void BtnDelete_Clicked(object sender, EventArgs e)
        {
            // Shares the save guard, so a delete cannot start while a save is running and the
            // reverse is also true.
            if (_userTapped)
                return;
            _userTapped = true;

            bool Answer = await this.DisplayAlert(AppResources.GeneralDisplayAlertTitleInfo, AppResources.GeneralActionConfirmDeleteItem, AppResources.GeneralDisplayAlertBtnYes, AppResources.GeneralDisplayAlertBtnNo);
            // Declining clears the flag and leaves the page open, without syncing.
            if (!Answer)
            {
                _userTapped = false;
                return;
            }
            try
            {
                try
                {
                    // With no Item nothing is deleted, but the finally block still syncs and
                    // closes the page.
                    if (Item != null)
                    {
                        var table = await cloudService.GetTableAsync<Service>();
                        await table.DeleteItemAsync(Item);
                    }
                }
                catch (Exception ex)
                {
                    // Delete errors are only reported, with no alert, and the page then closes
                    // through the finally block.
                    Crashes.TrackError(ex);
                }
            }
            finally
            {
                _userTapped = false;
                await Navigation.PushPopupAsync(loadingPage);
                try
                {
                    await cloudService.SyncOfflineCacheAsync();
                }
                catch { }
                await Navigation.RemovePopupPageAsync(loadingPage);
                await Navigation.PopModalAsync();
            }

        }

        private void CellServiceName_Tapped(object sender, EventArgs e)
        {
            entryServiceName.Focus();
        }

        private async void BtnClose_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }

        private void CellDuration_Tapped(object sender, EventArgs e)
        {
            timepickerDuration.Focus();
        }

        private void CellColor_Tapped(object sender, EventArgs e)
        {
            colorpicker.Focus();
        }

        private void colorpicker_Unfocused(object sender, FocusEventArgs e)
        {
            try
            {
                // With no selection, SelectedIndex is -1 and ElementAt throws. The empty catch
                // then leaves the previous colour in place.
                var ColorString = colorDict.ElementAt(colorpicker.SelectedIndex).Key;
                colorpicker.BackgroundColor = Color.FromHex(ColorString);
                colorpicker.TextColor = Color.White;
            }
            catch { }
        }

        private void timepickerDuration_Unfocused(object sender, FocusEventArgs e)
        {
            // A zero duration is replaced with 5 minutes when the picker loses focus.
            if (timepickerDuration.Time.TotalMinutes == 0)
            {
                timepickerDuration.Time = TimeSpan.FromMinutes(5);
            }
        }

        private void stepperCapacity_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            // Keeps the label showing the stepper's current capacity, which also becomes the saved
            // Capacity.
            LblStepper.Text = e.NewValue.ToString();
        }
    }
}
