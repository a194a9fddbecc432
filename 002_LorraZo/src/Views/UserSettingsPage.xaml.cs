/*
 * Lets the signed-in user manage the profile picture, open privacy, profile and portal settings,
 * and log out. The picture lives in the preference "UserProfileImgPath", which holds a file path,
 * an empty string when none was ever set, or the placeholder name "siluette.png". Every handler
 * that changes it also sends "UpdateImageProfile" through MessagingCenter so subscribers can
 * refresh. ArrangeButtons then recomputes whether crop and delete are offered. Logout syncs and
 * purges the offline cache, wipes stored settings except two flags, deletes the sync database and
 * returns to the login page.
 */
using System;
using LorraZo.Abstractions;
using LorraZo.Helpers;
using LorraZo.Resources;
using Microsoft.AppCenter.Crashes;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Rg.Plugins.Popup.Extensions;
using Stormlion.ImageCropper;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LorraZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserSettingsPage : ContentPage
    {
        /// <summary>
        /// Resolved once in the constructor and used only by logout to sync and purge the offline
        /// cache.
        /// </summary>
        private ICloudService cloudService;

        public UserSettingsPage()
        {
            InitializeComponent();
            // When the app is not a portal, the portal item is hidden with transparent text and
            // disabled rather than made invisible, so it still takes up its place in the layout.
            if (!App.IsPortal)
            {
                itemUserPortal.TextColor = Color.Transparent;
                itemUserPortal.IsEnabled = false;
            }

            cloudService = ServiceLocator.Instance.Resolve<ICloudService>();

            // Runs before ArrangeButtons because it may reset a missing file to the placeholder,
            // which then hides delete and crop.
            LoadProfileImg();

            ArrangeButtons();
        }

        protected void ArrangeButtons()
        {
            // Buttons appear only for a real picture. For example, "" or "siluette.png" gives
            // false, while a stored photo path gives true. Crop always follows delete's
            // visibility.
            btnDelete.IsVisible = (Preferences.Get("UserProfileImgPath", "") != "" && Preferences.Get("UserProfileImgPath", "") != "siluette.png");
            btnCrop.IsVisible = btnDelete.IsVisible;
        }

        /// <summary>
        /// Shared by both navigation handlers so a quick double tap does not push the same page
        /// twice. It is cleared once the push completes.
        /// </summary>
        private bool _userTapped = false;

        private async void ItemPrivacySettings_Tapped(object sender, EventArgs e)
        {
            if (_userTapped)
                return;

            _userTapped = true;
            await Navigation.PushAsync(new PrivacySettingsPage());
            _userTapped = false;
        }

        private async void ItemLogOut_Tapped(object sender, EventArgs e)
        {
            // Nothing happens unless the user confirms with the Yes button.
            if (await this.DisplayAlert(AppResources.UserProfilePageDisplayAlertTitleLogout, AppResources.UserProfilePageDisplayAlertMessageLogout, AppResources.GeneralDisplayAlertBtnYes, AppResources.GeneralDisplayAlertBtnNo))
            {
                LoadingPopup loadingPage = new LoadingPopup();
                await Navigation.PushPopupAsync(loadingPage);
                try
                {
                    // Pushes pending local changes before the cache is purged. Any exception is
                    // swallowed so logout continues even when the sync fails.
                    await cloudService.SyncOfflineCacheAsync("");
                }
                catch
                {
                }

                await Navigation.RemovePopupPageAsync(loadingPage);

                await cloudService.PurgeOfflineCacheAsync();

                // These two flags are read before the wipe and written back after it, so they
                // outlive Clear and RemoveAll. A key that was never set comes back stored as "".
                var AppIOBannerShowed = Preferences.Get("AppIOBannerShowed", "");
                var AppIsPortalShowed = Preferences.Get("AppIsPortalShowed", "");

                Preferences.Clear();
                SecureStorage.RemoveAll();

                Preferences.Set("AppIOBannerShowed", AppIOBannerShowed);
                Preferences.Set("AppIsPortalShowed", AppIsPortalShowed);


                if (System.IO.File.Exists(App.dbPathsync))
                    System.IO.File.Delete(App.dbPathsync);

                // Replacing MainPage discards the whole navigation stack, so Back cannot return to
                // signed-in pages.
                Application.Current.MainPage = new NavigationPage(new LoginPage());
            }
        }

        protected void LoadProfileImg()
        {
            // An empty path leaves imgProfile untouched.
            if (Preferences.Get("UserProfileImgPath", "") != "")
            {
                if (System.IO.File.Exists(Preferences.Get("UserProfileImgPath", "")))
                {
                    imgProfile.Source = Preferences.Get("UserProfileImgPath", "");
                }
                else
                {
                    // The stored file no longer exists. The page falls back to the placeholder,
                    // persists that choice and notifies subscribers.
                    imgProfile.Source = "siluette.png";
                    Preferences.Set("UserProfileImgPath", "siluette.png");
                    MessagingCenter.Send<UserSettingsPage>(this, "UpdateImageProfile");
                }
            }
        }

        private async void ItemUserDetails_Tapped(object sender, EventArgs e)
        {
            if (_userTapped)
                return;

            _userTapped = true;
            await Navigation.PushAsync(new UserProfilePage());
            _userTapped = false;
        }

        [Obsolete]
        private async void BtnTakePhoto_Clicked(object sender, EventArgs e)
        {
            // Permission is requested only when it is not already granted. The request's answer
            // decides the branch, and a refusal offers to open the app settings.
            PermissionStatus status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);
            if (status != PermissionStatus.Granted)
            {
                var results = await CrossPermissions.Current.RequestPermissionsAsync(new[] { Permission.Camera });
                status = results[Permission.Camera];
            }

            if (status == PermissionStatus.Granted)
            {
                var camera = CrossMedia.Current;
                var fileFromCamera = await camera.TakePhotoAsync(new StoreCameraMediaOptions
                {
                    PhotoSize = PhotoSize.Small,
                    CompressionQuality = 70,
                    DefaultCamera = CameraDevice.Front,
                    Name = $"{Guid.NewGuid()}.jpg"
                });

                // A null result, such as a cancelled capture, leaves the stored path and image
                // unchanged.
                if (fileFromCamera == null)
                    return;
                // The path is stored before ArrangeButtons runs, so crop and delete become visible
                // for the new photo.
                Preferences.Set("UserProfileImgPath", fileFromCamera.Path);
                MessagingCenter.Send<UserSettingsPage>(this, "UpdateImageProfile");
                ArrangeButtons();
                // The factory reopens the media file's stream each time the image source asks for
                // it.
                imgProfile.Source = ImageSource.FromStream(() =>
                {
                    return fileFromCamera.GetStream();
                });

            }
            else
            {
                if (await this.DisplayAlert(AppResources.GeneralDisplayAlertTitleCameraDisabled, AppResources.GeneralDisplayAlertMessageCameraForPhotoDisabled, AppResources.GeneralDisplayAlertAcceptCameraDisabled, AppResources.GeneralDisplayAlertCancelCameraDisabled))
                {
                    CrossPermissions.Current.OpenAppSettings();
                }
            }

        }

        private async void BtnChoosePhoto_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Initialize must complete before IsPickPhotoSupported is checked.
                await CrossMedia.Current.Initialize();

                if (!CrossMedia.Current.IsPickPhotoSupported)
                {
                    await DisplayAlert(AppResources.GeneralDisplayAlertTitlePhotosNotAccess, AppResources.GeneralDisplayAlertMessagePhotosNotAccess, AppResources.GeneralDisplayAlertBtnOK);
                    return;
                }

                var fileFromPick = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
                {
                    PhotoSize = PhotoSize.Small,
                    CompressionQuality = 70
                });

                if (fileFromPick == null)
                    return;
                Preferences.Set("UserProfileImgPath", fileFromPick.Path);
                MessagingCenter.Send<UserSettingsPage>(this, "UpdateImageProfile");
                ArrangeButtons();
                imgProfile.Source = ImageSource.FromStream(() =>
                {
                    return fileFromPick.GetStream();
                });
            }
            catch (Exception ex)
            {
                // Errors are reported to App Center, tagged with the handler name, instead of
                // escaping this async void handler.
                System.Collections.Generic.Dictionary<string, string> dcEvent = new System.Collections.Generic.Dictionary<string, string> { {"Event", "BtnChoosePhoto_Clicked" } };
                Crashes.TrackError(ex, dcEvent);
            }
        }

        private async void BtnCrop_Clicked(object sender, EventArgs e)
        {
            // Android crops to a rectangle and other platforms to an oval. Both branches otherwise
            // handle the result the same way.
            await CrossMedia.Current.Initialize();

            if (Device.RuntimePlatform == Device.Android)
            {
                new ImageCropper()
                {
                    CropShape = ImageCropper.CropShapeType.Rectangle,
                    Success = (imageFile) =>
                {
                    // The success callback's UI work is wrapped in BeginInvokeOnMainThread so it
                    // runs on the main thread before imgProfile is updated.
                    Device.BeginInvokeOnMainThread(() =>
                    {

                        this.imgProfile.Source = ImageSource.FromFile(imageFile);

                        byte[] imagebyteArray = System.IO.File.ReadAllBytes(imageFile);
                        // The cropped bytes go to a new file whose name is the old path plus
                        // ".jpg", for example "/x/a.jpg" becomes "/x/a.jpg.jpg". The previous file
                        // is left in place.
                        Preferences.Set("UserProfileImgPath", Preferences.Get("UserProfileImgPath", "") + ".jpg");
                        System.IO.File.WriteAllBytes(Preferences.Get("UserProfileImgPath", ""), imagebyteArray);
                        MessagingCenter.Send<UserSettingsPage>(this, "UpdateImageProfile");

                    });
                }
                }.Show(this, Preferences.Get("UserProfileImgPath", ""));
            }
            else
            {
                new ImageCropper()
                {
                    CropShape = ImageCropper.CropShapeType.Oval,
                    Success = (imageFile) =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        this.imgProfile.Source = ImageSource.FromFile(imageFile);

                        byte[] imagebyteArray = System.IO.File.ReadAllBytes(imageFile);
                        // Same handling as the Android branch: the path gains ".jpg", the bytes
                        // are copied there and subscribers are notified.
                        Preferences.Set("UserProfileImgPath", Preferences.Get("UserProfileImgPath", "") + ".jpg");
                        System.IO.File.WriteAllBytes(Preferences.Get("UserProfileImgPath", ""), imagebyteArray);
                        MessagingCenter.Send<UserSettingsPage>(this, "UpdateImageProfile");

                    });
                }
                }.Show(this, Preferences.Get("UserProfileImgPath", ""));
            }

        }

        /// <summary>
        /// Resets to the placeholder and clears "UserProfileImgUri". No image file is deleted.
        /// </summary>
        private void BtnDelete_Clicked(object sender, EventArgs e)
        {
            imgProfile.Source = "siluette.png";
            Preferences.Set("UserProfileImgPath", "siluette.png");
            Preferences.Set("UserProfileImgUri", "");
            MessagingCenter.Send<UserSettingsPage>(this, "UpdateImageProfile");
            ArrangeButtons();
        }

        /// <summary>
        /// This item can only be tapped when App.IsPortal is true, because the constructor disables
        /// it otherwise.
        /// </summary>
        private async void itemUserPortal_Tapped(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new PortalSettingsPage());
        }
    }
}
