/*
 * Shows a popup where the user writes a message and hands it back to the app through
 * App.CustomizedMessage. Business-role users and admins also see a list of saved messages, loaded
 * from the cloud BusinessSetting table with two standard texts added at the end. They can tap an
 * entry to copy it into the editor, delete saved entries, or save the typed text before sending.
 * Closing the popup completes PopupClosedTask, so a caller can await it and then read
 * App.CustomizedMessage, which stays empty when the close button was used.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using LorraZo.Helpers;
using LorraZo.Models;
using LorraZo.Abstractions;
using LorraZo.Resources;
using Microsoft.AppCenter.Crashes;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Pages;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace LorraZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SendMessagePopup : PopupPage
    {
        /// <summary>
        /// Created anew in each OnAppearing and completed in OnDisappearing, so PopupClosedTask is
        /// only usable once the popup has appeared.
        /// </summary>
        TaskCompletionSource<bool> taskCompletionSource;
        /// <summary>
        /// While true, list taps are ignored; the save handler also sets it so a tap cannot
        /// overwrite the editor during an upload.
        /// </summary>
        bool _userTapped;

        ICloudService cloudService;

        ObservableRangeCollection<BusinessSetting> messages;
        public ObservableRangeCollection<BusinessSetting> Messages
        {
            get
            {
                // Created on first read, so Refresh and delete can use the collection without a
                // null check.
                return messages ?? (messages = new ObservableRangeCollection<BusinessSetting>());
            }
            set
            {
                if (messages != value)
                {
                    messages = value;
                }
            }
        }

        public Task PopupClosedTask => taskCompletionSource.Task;

        public SendMessagePopup()
        {
            this.InitializeComponent();

            if (Device.RuntimePlatform == "Android")
            {
                this.HasSystemPadding = true;
                this.SystemPaddingSides = Rg.Plugins.Popup.Enums.PaddingSide.Bottom;
                // On Android the spacer takes the height of the bottom system padding, so the
                // buttons stay above the system bar.
                BottomSpace.HeightRequest = this.SystemPadding.Bottom;
            }

            // Cleared up front so a message left by an earlier popup is not mistaken for this
            // one's result.
            App.CustomizedMessage = "";

            cloudService = ServiceLocator.Instance.Resolve<ICloudService>();

            Padding = new Thickness(0, 80, 0, 0);
            // Only business-role users and admins get the saved-message list, its title and the
            // save button; everyone else can only type and send.
            listView.IsVisible = App.IsBusinessRole || Preferences.Get("Role", "") == RoleType.Admin;
            lbltitlemsg.IsVisible = App.IsBusinessRole || Preferences.Get("Role", "") == RoleType.Admin;
            BtnSendAndSave.IsVisible = App.IsBusinessRole || Preferences.Get("Role", "") == RoleType.Admin;

        }

        async Task Refresh()
        {
            var messagesTable = await cloudService.GetTableAsync<BusinessSetting>();
            // ReplaceRange swaps in every server row first, so the two standard messages added
            // next always come last and are not doubled when Refresh runs again.
            Messages.ReplaceRange(await messagesTable.ReadAllItemsAsync());

            Messages.Add(new BusinessSetting { Name = "CustomizedMessage", Value = AppResources.SendMessagePopupStandardMessage1 });
            Messages.Add(new BusinessSetting { Name = "CustomizedMessage", Value = AppResources.SendMessagePopupStandardMessage2 });

            listView.ItemsSource = Messages;
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            taskCompletionSource = new TaskCompletionSource<bool>();

                // The list is loaded only for the roles that can see it; a load failure is
                // reported and leaves the editor usable.
                if (App.IsBusinessRole || Preferences.Get("Role", "") == RoleType.Admin)
                {
                    try
                    {
                        await Refresh();
                    }
                    catch (Exception ex)
                    {
                        Crashes.TrackError(ex);
                    }
                }
            

        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Fires when the popup leaves the screen by any route, whether send, save or the close
            // button.
            taskCompletionSource.SetResult(true);
        }

        void listView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (_userTapped)
            {
                return;
            }
            _userTapped = true;
            try
            { 
                // Copies only the tapped entry's text; its name and id stay behind.
                EditorMessage.Text = ((BusinessSetting)e.Item).Value;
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

        async void BtnSend_Clicked(object sender, EventArgs e)
        {
            // The text is stored before closing, so it is already set when PopupClosedTask
            // completes.
            App.CustomizedMessage = EditorMessage.Text;
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
        }

        async void BtnSendAndSave_Clicked(object sender, EventArgs e)
        {
            App.CustomizedMessage = EditorMessage.Text;

            _userTapped = true;
            try
            {
                // BusinessId falls back to an empty string when no value is stored in preferences.
                var itemToSave = new
                BusinessSetting()
                {
                    BusinessId = Preferences.Get("BusinessId", ""),
                    Name = "CustomizedMessage",
                    Value = App.CustomizedMessage,
                };
                var messagesTable = await cloudService.GetTableAsync<BusinessSetting>();
                await messagesTable.UpsertItemAsync(itemToSave);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                // The popup stays open, so the message can be sent without saving or saved again.
                await DisplayAlert(AppResources.GeneralDisplayAlertTitleError, AppResources.GeneralDisplayErrorTryAgain, AppResources.GeneralDisplayAlertBtnOK);
                return;
            }
            finally
            {
                _userTapped = false;
            }
            // Reached only after a successful upsert, because the error path returns before this
            // line.
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
        }

        async void ImageButton_Clicked(object sender, EventArgs e)
		{
            // An empty message tells the caller the user closed without sending.
            App.CustomizedMessage = "";
			await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
		}


        async void BtnDeleteItem_Clicked(object sender, EventArgs e)
        {
            Button _button = (Button)sender;
            // Each delete button's CommandParameter carries the BusinessSetting of its row.
            var _item = (BusinessSetting)_button.CommandParameter;

            // The entry leaves the list before the server call, so a failed delete is only
            // reported and the list is not restored.
            Messages.Remove(_item);
            try
            {
                var messagesTable = await cloudService.GetTableAsync<BusinessSetting>();
                await messagesTable.DeleteItemAsync(_item);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
    }
}
