/*
 * Shows the user's appointments in a day, week or month calendar control and lets the user open,
 * edit, delete or add bookings from it. Every appearance may first sync the local appointment
 * cache and then rebuilds the calendar through Refresh. The first appearance after start also
 * reconciles role, business, customer and user records with the cloud. Refresh reads appointments
 * and customers, filters them by role and refills Items, which the control uses as its data
 * source. Taps on cells, inline month entries and the inline button all go through
 * Schedule_AppointmentAction. The _userTapped flag and IsBusy keep navigation and refreshes from
 * overlapping.
 */
using Itenso.TimePeriod;
using Microsoft.AppCenter.Crashes;
using Microsoft.WindowsAzure.MobileServices;
using Plugin.FirebasePushNotification;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.SfSchedule.XForms;
using Rg.Plugins.Popup.Pages;
using LorraZo.Helpers;
using LorraZo.Models;
using LorraZo.Extensions;
using LorraZo.Services;
using LorraZo.Abstractions;

namespace LorraZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomeSchedules : ContentPage
    {
        /// <summary>
        /// Refresh sets this to true when the appointment table has no rows at all, before any role
        /// filtering. The month inline loader then shows the new-appointment button even when the
        /// control passes no appointment list.
        /// </summary>
        private bool ShowInLineButtonWorkaround = false;
        private ICloudService cloudService;
        public ICloudTable<User> UserTable;
        public ICloudTable<Business> BusinessTable;
        /// <summary>
        /// Refresh clears and refills this one instance rather than replacing it, so the control
        /// keeps observing the same collection.
        /// </summary>
        private ObservableCollection<CustomAppointment> items;
        /// <summary>
        /// Guard shared by the tap handlers and the delete prompt. It is set before an awaited
        /// navigation or prompt and reset afterwards, so a second tap during the await returns at
        /// once instead of pushing a page twice.
        /// </summary>
        private bool _userTapped = false;

        /// <summary>
        /// The getter creates the collection on first use, so callers never get null. The setter
        /// only stores a different reference and raises no change notification.
        /// </summary>
        public ObservableCollection<CustomAppointment> Items
        {
            get
            {
                return items ?? (items = new ObservableCollection<CustomAppointment>());
            }
            set
            {
                if (items != value)
                {
                    items = value;
                }
            }
        }

        /// <summary>
        /// Time label format for the day and week views. The constructor replaces it when
        /// App.IsTwelveHourFormat is true, before RefreshScheduleTheme reads it, so the themed
        /// labels pick up the replacement.
        /// </summary>
        private string ScheduleTimeFormat = "hh a";
        /// <summary>
        /// One popup instance is reused: each sync pushes it and removes it again.
        /// </summary>
        private LoadingPopup loadingPage = new LoadingPopup();

        /// <summary>
        /// Wires the control events, locale, view choice, theme and message subscriptions before
        /// the page is shown.
        /// </summary>
        public HomeSchedules()
        {
            InitializeComponent();

            if (App.IsDemo) { Title = App.MainName; }

            cloudService = ServiceLocator.Instance.Resolve<ICloudService>();

            // OnMonthInlineLoadedEvent is detached and re-attached around a delete in
            // Schedule_AppointmentAction. The other two handlers stay attached for the page's
            // lifetime.
            schedule.MonthInlineAppointmentTapped += Schedule_MonthInlineAppointmentTapped;
            schedule.VisibleDatesChangedEvent += Schedule_VisibleDatesChangedEvent;
            schedule.OnMonthInlineLoadedEvent += Schedule_OnMonthInlineLoadedEvent;

            if (App.IsTwelveHourFormat) { ScheduleTimeFormat = "HH"; }

            //Locale
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // DayOfWeek numbers Sunday as 0, and the control is given that value plus one. For a
            // culture whose week starts on Monday (enum value 1), the control receives 2.
            int firstIndex = (int)culture.DateTimeFormat.FirstDayOfWeek;
            schedule.Locale = culture.TwoLetterISOLanguageName;
            schedule.FirstDayOfWeek = firstIndex + 1;

            // Sets the earliest date the control will display to 30 days before today.
            schedule.MinDisplayDate = DateTime.Today.AddDays(-30);

            schedule.ShowAppointmentsInline = true;

            // The stored view defaults to 0 and is cast to the enum. SetScheduleView writes it
            // back and sets the matching icon, but a stored value matching none of Day, Week or
            // Month changes neither.
            int DefaultOption = Preferences.Get("ScheduleSelectionView", 0);
            SetScheduleView((ScheduleSelectionView)DefaultOption);

            RefreshScheduleTheme();
            // Removing this page's subscription before adding it keeps the page registered at most
            // once per message.
            MessagingCenter.Unsubscribe<App>(this, "App_ChangeTheme");
            MessagingCenter.Subscribe<App>(this, "App_ChangeTheme", async (sender) =>
            {
                RefreshScheduleTheme();
            });

            MessagingCenter.Unsubscribe<App>(this, "Push_RefreshSchedule");
            // A push-triggered refresh goes through Refresh, so it is dropped if a refresh is
            // already running.
            MessagingCenter.Subscribe<App>(this, "Push_RefreshSchedule", async (sender) =>
            {
                await Refresh();
            });
        }

        /// <summary>
        /// Builds new settings objects from the App color hex strings on each call, so a theme
        /// message restyles the control. Settings are assigned in sequence, so any exception leaves
        /// the earlier ones applied; the exception is reported to crash tracking.
        /// </summary>
        private void RefreshScheduleTheme()
        {
            try
            {
                // Day and week label settings share ScheduleTimeFormat with a 14-point label size.
                DayLabelSettings dayLabelSettings = new DayLabelSettings
                {
                    TimeFormat = ScheduleTimeFormat,
                    TimeLabelSize = 14,
                };
                DayViewSettings dayViewSettings = new DayViewSettings
                {
                    DayLabelSettings = dayLabelSettings,
                    TimeSlotColor = Color.FromHex(App.BackgroundColor),
                    TimeSlotBorderColor = Color.Gray,
                    NonWorkingHoursTimeSlotColor = Color.FromHex(App.SecondaryBackgroundColor),
                    VerticalLineColor = Color.Gray
                };
                schedule.DayViewSettings = dayViewSettings;

                MonthViewSettings monthViewSettings = new MonthViewSettings
                {
                    TodayBackground = Color.FromHex(App.PrimaryColor),
                    SelectionTextColor = Color.FromHex(App.MainLabelColor)
                };
                schedule.MonthViewSettings = monthViewSettings;

                ViewHeaderStyle viewHeaderStyle = new ViewHeaderStyle
                {
                    BackgroundColor = Color.FromHex(App.BackgroundColor),
                    DayTextColor = Color.FromHex(App.MainLabelColor),
                    DateTextColor = Color.FromHex(App.MainLabelColor),
                    CurrentDateTextColor = Color.FromHex(App.PrimaryColor),
                    CurrentDayTextColor = Color.FromHex(App.PrimaryColor),
                };
                schedule.ViewHeaderStyle = viewHeaderStyle;

                MonthViewCellStyle monthViewCellStyle = new MonthViewCellStyle
                {
                    BackgroundColor = Color.FromHex(App.BackgroundColor),
                    TextColor = Color.FromHex(App.MainLabelColor),
                    NextMonthBackgroundColor = Color.FromHex(App.BackgroundColor),
                    NextMonthTextColor = Color.Gray,
                    PreviousMonthBackgroundColor = Color.FromHex(App.BackgroundColor),
                    PreviousMonthTextColor = Color.Gray,
                    TodayTextColor = Color.FromHex(App.SecondaryColor),
                    TodayBackgroundColor = Color.FromHex(App.BackgroundColor)
                };
                schedule.MonthCellStyle = monthViewCellStyle;

                WeekViewSettings weekViewSettings = new WeekViewSettings
                {
                    TimeSlotColor = Color.FromHex(App.BackgroundColor),
                    TimeSlotBorderColor = Color.Gray,
                    AllDayAppointmentLayoutColor = Color.FromHex(App.SecondaryBackgroundColor),
                    NonWorkingHoursTimeSlotColor = Color.FromHex(App.SecondaryBackgroundColor),
                    VerticalLineColor = Color.Gray
                };
                WeekLabelSettings weekLabelSettings = new WeekLabelSettings
                {
                    TimeFormat = ScheduleTimeFormat,
                    TimeLabelSize = 14
                };
                weekViewSettings.WeekLabelSettings = weekLabelSettings;

                schedule.WeekViewSettings = weekViewSettings;

                // The selection style is only applied on iOS; other platforms keep the control
                // default.
                if (Device.RuntimePlatform == Device.iOS)
                {
                    SelectionStyle selectionStyle = new SelectionStyle
                    {
                        BackgroundColor = Color.FromHex(App.SecondaryBackgroundColor)
                    };
                    if (selectionStyle != null)
                    {
                        schedule.SelectionStyle = selectionStyle;
                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Rebuilds Items from the cloud tables. A call made while IsBusy is true returns
        /// immediately, so overlapping calls are dropped rather than queued; the finally block
        /// always clears the flag.
        /// </summary>
        private async Task Refresh()
        {
            if (IsBusy) { return; }
            IsBusy = true;

            try
            {
                var table = await cloudService.GetTableAsync<Appointment>();
                var appointments = await table.ReadAllItemsAsync();
                // The workaround flag counts every appointment row, not just those the user will
                // see.
                if (appointments.Count == 0) { ShowInLineButtonWorkaround = true; }
                else { ShowInLineButtonWorkaround = false; }

                // Items is only cleared after the appointment read succeeds. If that read throws,
                // the previous items stay visible.
                Items.Clear();
                
                var customerTable = await cloudService.GetTableAsync<Customer>();
                var customers = await customerTable.ReadAllItemsAsync();
                IEnumerable<Appointment> ondb;
                // Business users see only the appointments whose BusinessId equals the stored one.
                // Other users get the appointments whose CustomerId matches a local customer row,
                // through an inner join, plus those whose CustomerId equals App.CodiceIPA. An
                // appointment with no matching customer row and a different CustomerId is left
                // out.
                if (App.IsBusinessRole)
                {
                    var business_id = Preferences.Get("BusinessId", "");
                    ondb = appointments.Where(a => a.BusinessId == business_id);
                }
                else
                {
                    ondb = appointments.Join(customers, ap => ap.CustomerId, cu => cu.Id, (ap, cu) => ap)
                                .Concat(appointments.Where(a => a.CustomerId == App.CodiceIPA));
                }

                foreach (var item in ondb)
                {
                    // The customer view titles an entry "ServiceName [BusinessName]". Business and
                    // Admin users get "CustomerName [ServiceName]" instead, e.g. "Rossi [Visit]".
                    var _subject = item.ServiceName + " [" + item.BusinessName + "]";
                    if (App.IsBusinessRole || Preferences.Get("Role", "") == RoleType.Admin) { _subject = item.CustomerName + " [" + item.ServiceName + "]"; }

                    // An appointment counts as all-day only when its start and end are exactly
                    // equal.
                    var _allday = false;
                    if (item.StartDate == item.EndDate) { _allday = true; }

                    Items.Add(new CustomAppointment()
                    {
                        AppointmentId = item.Id,
                        BusinessId = item.BusinessId,
                        CustomerId = item.CustomerId,
                        ServiceId = item.ServiceId,
                        StartTime = item.StartDate,
                        EndTime = item.EndDate,
                        Subject = _subject,
                        Location = item.BusinessName,
                        Notes = item.CustomerName,
                        Color = Color.FromHex(item.Color),
                        IsAllDay = _allday
                    });
                }

                // The data source is assigned on the main thread because Refresh can continue on a
                // background thread after its awaits.
                Device.BeginInvokeOnMainThread(() =>
                {
                    schedule.DataSource = Items;
                });
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Runs when the app resumes while this page is subscribed. It syncs only if a push asked
        /// for it or more than 360 seconds have passed since LastRefresh, and only while the app is
        /// in the foreground; it then always refreshes.
        /// </summary>
        async void Handle_OnResumeHandler(object sender, EventArgs e)
        {
            // Waits 100 ms before acting.
            await Task.Delay(100);
            Console.WriteLine("OnPauseResumeWithPage");
            // A missing LastRefresh defaults to an hour ago, so 3600 seconds exceed the 360-second
            // threshold and a sync happens.
            DateTime LastRefresh = Preferences.Get("LastRefresh", DateTime.Now.AddHours(-1));
            var timerefresh = (int)(DateTime.Now - LastRefresh).TotalSeconds;
            // Example: LastRefresh 5 minutes ago gives 300, which is not above 360, so only a
            // pending push triggers the sync.
            if (App.PushRefreshSchedule || timerefresh > (3 * 120))
            {
                if (App.IsInForeground)
                {
                    try
                    {
                        await Navigation.PushPopupAsync(loadingPage, true);
                        try
                        {
                            // Sync errors are swallowed so the popup is still removed and the
                            // refresh below still runs.
                            await cloudService.SyncOfflineCacheAsync("appointment");
                        }
                        catch { }

                        await Navigation.RemovePopupPageAsync(loadingPage, true);
                        // The push flag is cleared only when the popup push and removal both
                        // succeed, so a failure leaves it set for the next attempt.
                        App.PushRefreshSchedule = false;
                    }
                    catch { }
                }
            }

            // Refresh runs whether or not the sync happened or succeeded.
            await Refresh();
        }

        /// <summary>
        /// Subscribes the resume handler, updates the status bar and connectivity banner, performs
        /// the one-time first-start setup, handles a pending deep link and then syncs and
        /// refreshes. OnDisappearing removes the subscriptions added here.
        /// </summary>
        protected override async void OnAppearing()
        {
            (Xamarin.Forms.Application.Current as App).OnResumeHandler += Handle_OnResumeHandler;

            base.OnAppearing();
            // Waits 100 ms after the base call before touching the status bar services.
            await Task.Delay(100);

            //Status Bar
            DependencyService.Get<IStatusBarStyleManager>().SetDefaultContent();

            DependencyService.Get<IStatusBar>().ShowStatusBar();

            //Check internet connection
            App.isInternetAccess = Connectivity.NetworkAccess == NetworkAccess.Internet;
            Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
            lblInternetConnection.IsVisible = !App.isInternetAccess;

            // Recomputed on every appearance: true only when a BusinessId is stored and the stored
            // role is Business.
            App.IsBusinessRole = Preferences.Get("BusinessId", "") != "" && Preferences.Get("Role", "") == RoleType.Business;
            // First-start setup runs once per app start, because App.FirstStart is cleared at the
            // end of this block. It branches on the stored role, then syncs the user row.
            if (App.FirstStart)
            {
                var role = Preferences.Get("Role", "");
                // Any stored role outside Customer, Business and Admin, including none, is set to
                // Customer. SetRole is awaited, so the user-row update below writes the new role.
                if (role != RoleType.Customer && role != RoleType.Business && role != RoleType.Admin)
                {
                    await SetRole(RoleType.Customer);
                }
                else if (Preferences.Get("BusinessId", "") == "" && Preferences.Get("Role", "") == RoleType.Business)
                {
                    // A business user without a stored BusinessId is sent to create a business
                    // profile first.
                    await Navigation.PushModalAsync(new NavigationPage(new BusinessProfilePage()));
                }
                else if (Preferences.Get("BusinessId", "") != "" && Preferences.Get("Role", "") == RoleType.Business)
                {
                    // The HasCalendar and HasService flags are set here and reused later by
                    // BtnAddAppointment_Clicked to block bookings.
                    var ctable = await cloudService.GetTableAsync<Models.Calendar>();
                    var citems = await ctable.ReadAllItemsAsync();
                    App.HasCalendar = citems.Count > 0;

                    var stable = await cloudService.GetTableAsync<Service>();
                    var sitems = await stable.ReadAllItemsAsync();
                    App.HasService = sitems.Count > 0;

                    // Only the missing items become lines, passed as format arguments 0 and 1. For
                    // example, with a calendar present and no service, calendar_list is empty and
                    // service_list is a new line with "- " and the service list title.
                    var calendar_list = "";
                    if (!App.HasCalendar) { calendar_list = Environment.NewLine + "- " + LorraZo.Resources.AppResources.CalendarListPageTitle; }
                    var service_list = "";
                    if (!App.HasService) { service_list = Environment.NewLine + "- " + LorraZo.Resources.AppResources.ServiceListPageTitle; }

                    if (!App.HasCalendar || !App.HasService)
                    {
                        var alert_msg = String.Format(LorraZo.Resources.AppResources.GeneralDisplayAlertBusinessToEnable, calendar_list, service_list);
                        // The portal variant replaces the message with one that takes no list
                        // arguments.
                        if (App.IsPortal) { alert_msg = LorraZo.Resources.AppResources.GeneralDisplayAlertBusinessPortalToEnable; }
                        await DisplayAlert(LorraZo.Resources.AppResources.GeneralDisplayAlertTitleAlert
                        , alert_msg
                        , LorraZo.Resources.AppResources.GeneralDisplayAlertBtnOK);
                    }
                    else
                    {
                        //Check disable business
                        BusinessTable = await cloudService.GetTableAsync<Business>();
                        var mybusinessid = Preferences.Get("BusinessId", "");

                        Business mybusiness;
                        // If the stored business cannot be read, the stored BusinessId is cleared,
                        // so IsBusinessRole will be false on the next appearance.
                        try
                        {
                            mybusiness = await BusinessTable.ReadItemAsync(mybusinessid);
                        }
                        catch
                        {
                            mybusiness = null;
                            Preferences.Set("BusinessId", "");
                        }

                        // A readable business is marked as not disabled, both in App and in the
                        // row written back.
                        if (mybusiness != null)
                        {
                            App.IsBusinessDisabled = false;
                            mybusiness.IsDisabled = false;
                            await BusinessTable.UpdateItemAsync(mybusiness);
                        }
                    }
                }
                else if (Preferences.Get("Role", "") == RoleType.Customer)
                {
                    //Controllare se declinato o non impostato registrazione IO
                    if (!App.IsDemo)
                    {
                        // Customer branch. Outside demo mode, the IO wizard is shown if it is
                        // enabled, its flag is empty and this is not a portal; a portal shows its
                        // own wizard if its flag is empty.
                        if (App.IsAppIOEnabled == true && Preferences.Get("AppIOBannerShowed", "") == "" && !App.IsPortal)
                        {
                            await Navigation.PushModalAsync(new WizardIOPage());
                        }
                        else if (App.IsPortal == true && Preferences.Get("AppIsPortalShowed", "") == "")
                        {
                            await Navigation.PushModalAsync(new WizardPortalPage());
                        }
                    }

                    // Association runs before the loop below, so customer rows it creates also
                    // receive the current DeviceId and profile fields.
                    await AssociateCustomerToBusiness();

                    var CustomerTable = await cloudService.GetTableAsync<Models.Customer>();
                    var cit = await CustomerTable.ReadAllItemsAsync();
                    foreach (var item in cit)
                    {
                        //Update DeviceId
                        item.DeviceId = App.PushNotificationKey;
                        // The upload flag is still true here because it is only cleared later in
                        // the user block. Customer rows and the user row therefore get the same
                        // profile values.
                        if (Preferences.Get("UserProfilePreferencesToUpload", false) == true)
                        {
                            item.FiscalCode = Preferences.Get("UserProfileFiscalCode", "");
                            item.Firstname = Preferences.Get("UserProfileFirstName", "");
                            item.Lastname = Preferences.Get("UserProfileLastName", "");
                            item.Fullname = Preferences.Get("UserProfileFirstName", "") + " " + Preferences.Get("UserProfileLastName", "");
                        }
                        await CustomerTable.UpsertItemAsync(item);
                    }
                }
               
                // Syncs the user row online when a UserId is stored. Its failure handling may wipe
                // local state and return to the login page.
                UserTable = await cloudService.GetTableAsync<Models.User>();
                var user_id = Preferences.Get("UserId", "");
                if (user_id != "")
                {
                    try
                    {
                        Models.User user = await UserTable.ReadItemOnlineAsync(user_id);

                        //Update DeviceId
                        user.DeviceId = App.PushNotificationKey;

                        // With a pending profile upload, local values go to the server and the
                        // flag is cleared. Otherwise the server values are copied into
                        // preferences.
                        if (Preferences.Get("UserProfilePreferencesToUpload", false) == true)
                        {
                            user.MemberId = Preferences.Get("MemberId", "");
                            user.MobileKey = Preferences.Get("MobileKey", "");
                            user.FiscalCode = Preferences.Get("UserProfileFiscalCode", "");
                            user.Firstname = Preferences.Get("UserProfileFirstName", "");
                            user.Lastname = Preferences.Get("UserProfileLastName", "");
                            user.Fullname = Preferences.Get("UserProfileFirstName", "") + " " + Preferences.Get("UserProfileLastName", "");
                            Preferences.Set("UserProfilePreferencesToUpload", false);
                        }
                        else
                        {
                            //Aggiornamenti per conto di in caso di reinstallazione app
                            Preferences.Set("MemberId", user.MemberId);
                            Preferences.Set("MobileKey", user.MobileKey);
                            Preferences.Set("UserProfileFiscalCode", user.FiscalCode);
                            Preferences.Set("UserProfileFirstName", user.Firstname);
                            Preferences.Set("UserProfileLastName", user.Lastname);
                        }
                        // The role comes from preferences, which SetRole may have changed above in
                        // this same pass.
                        user.Role = Preferences.Get("Role", "");
                        await UserTable.UpdateItemOnlineAsync(user);

                        // Runs only after the user row update has succeeded.
                        FunctionUploadToWs FunctionUploadToWs = new FunctionUploadToWs();
                        await FunctionUploadToWs.UploadToWsPreferences();
                    }
                    catch (MobileServiceInvalidOperationException msioex)
                    {
                        // A NotFound response means the user row is gone from the server. The code
                        // shows an error, purges the offline cache, wipes preferences and secure
                        // storage, deletes the sync database file and returns to the login page.
                        if (msioex.Response.StatusCode == System.Net.HttpStatusCode.NotFound)
                        {
                            await DisplayAlert(LorraZo.Resources.AppResources.GeneralDisplayAlertTitleError
                            , LorraZo.Resources.AppResources.GeneralErrorUserNotFound
                            , LorraZo.Resources.AppResources.GeneralDisplayAlertBtnOK);

                            await cloudService.PurgeOfflineCacheAsync();

                            // Preferences.Clear erases everything, so the values to keep are read
                            // first. The wizard flags are always restored; the tenant values are
                            // restored only in demo mode.
                            var AppIOBannerShowed = Preferences.Get("AppIOBannerShowed", "");
                            var AppIsPortalShowed = Preferences.Get("AppIsPortalShowed", "");
                            var NameTenant = Preferences.Get("NameTenant", "");
                            var ApiIoKey = Preferences.Get("ApiIoKey", "");
                            var CdPortal = Preferences.Get("CdPortal", "");
                            Preferences.Clear();
                            SecureStorage.RemoveAll();
                            Preferences.Set("AppIOBannerShowed", AppIOBannerShowed);
                            Preferences.Set("AppIsPortalShowed", AppIsPortalShowed);

                            if (App.IsDemo)
                            {
                                Preferences.Set("NameTenant", NameTenant);
                                Preferences.Set("ApiIoKey", ApiIoKey);
                                Preferences.Set("CdPortal", CdPortal);
                            }

                            if (System.IO.File.Exists(App.dbPathsync))
                            {
                                System.IO.File.Delete(App.dbPathsync);
                            }
                            Application.Current.MainPage = new NavigationPage(new LoginPage());
                        }
                        else
                        {
                            // Any other status code is only reported, and first-start completion
                            // continues.
                            Crashes.TrackError(msioex, new Dictionary<string, string> {
                                { "Error", "Other then MobileServiceInvalidOperationException" },
                                { "Event", "HomeSchedules" },
                                { "Sub-event", "OnAppearing_FirstStart" }
                            });
                        }
                    }
                    catch (Exception exUser)
                    {
                        Crashes.TrackError(exUser, new Dictionary<string, string> {
                            { "Error", "UserTable.ReadItemOnlineAsync" },
                            { "Event", "HomeSchedules" },
                            { "Sub-event", "OnAppearing_FirstStart" }
                        });
                    }
                }
                // Cleared even when the user sync failed, so first-start setup is not retried
                // until the next app start.
                App.FirstStart = false;
            }

            // Only the "dlink" case is handled: it opens password reset with the stored value.
            // Both values are then reset so the page opens once.
            if (!string.IsNullOrWhiteSpace(App.DeepLinkCase) && App.DeepLinkCase == "dlink")
            {
                await Navigation.PushModalAsync(new NavigationPage(new ResetPasswordPage(App.DeepLinkValue)));
                //Back to Default value 
                App.DeepLinkValue = "";
                App.DeepLinkCase = "";
            }

            // The threshold here is 180 seconds, half of the one used on resume. Example:
            // LastRefresh 4 minutes ago gives 240, which syncs on appearing but not on resume.
            DateTime LastRefresh = Preferences.Get("LastRefresh", DateTime.Now.AddHours(-1));
            var timerefresh = (int)(DateTime.Now - LastRefresh).TotalSeconds;
            if (App.PushRefreshSchedule || timerefresh > (3 * 60))
            {
                try
                {
                    // Same popup-and-sync sequence as on resume. The push flag is cleared only
                    // when it completes without an exception.
                    await Navigation.PushPopupAsync(loadingPage, true);
                    try
                    {
                        await cloudService.SyncOfflineCacheAsync("appointment");
                    }
                    catch { }

                    await Navigation.RemovePopupPageAsync(loadingPage, true);
                    App.PushRefreshSchedule = false;
                }
                catch { }
            }
            // Refresh always runs last, after any first-start setup and sync.
            await Refresh();
        }
        /// <summary>
        /// Starts a new booking in one of three ways. Business users need a calendar and a service
        /// first and then search entities. A business without a profile goes to profile creation.
        /// Everyone else searches businesses, except in the two demo cases.
        /// Schedule_AppointmentAction also calls this with placeholder arguments and does not await
        /// it.
        /// </summary>
        private async void BtnAddAppointment_Clicked(object sender, EventArgs e)
        {
            // HasCalendar and HasService are only set during first-start setup, so they reflect
            // that check.
            if (App.IsBusinessRole)
            {
                var calendar_msg = "";
                if (!App.HasCalendar) { calendar_msg = Environment.NewLine + "- " + LorraZo.Resources.AppResources.CalendarListPageTitle; }
                var service_msg = "";
                if (!App.HasService) { service_msg = Environment.NewLine + "- " + LorraZo.Resources.AppResources.ServiceListPageTitle; }

                if (!App.HasCalendar || !App.HasService)
                {
                    var alert_msg = String.Format(LorraZo.Resources.AppResources.GeneralDisplayAlertBusinessToEnable, calendar_msg, service_msg);
                    if (App.IsPortal) { alert_msg = LorraZo.Resources.AppResources.GeneralDisplayAlertBusinessPortalToEnable; }
                    await DisplayAlert(LorraZo.Resources.AppResources.GeneralDisplayAlertTitleAlert
                    , alert_msg
                    , LorraZo.Resources.AppResources.GeneralDisplayAlertBtnOK);
                }
                else
                {
                    // _userTapped is reset after the push completes, so taps made during the
                    // navigation are ignored.
                    if (_userTapped) { return; }
                    _userTapped = true;
                    await Navigation.PushAsync(new SearchEntityPage(false), true);
                    _userTapped = false;
                }
            }
            else if (Preferences.Get("BusinessId", "") == "" && Preferences.Get("Role", "") == RoleType.Business)
            {
                if (_userTapped) { return; }
                _userTapped = true;
                await Navigation.PushModalAsync(new NavigationPage(new BusinessProfilePage()));
                _userTapped = false;
            }
            else
            {
                if (_userTapped) { return; }
                _userTapped = true;
                // The flag is reset before each early return, so later taps still work.
                if (App.IsDemo && string.IsNullOrWhiteSpace(App.CdPortal))
                {
                    await DisplayAlert(LorraZo.Resources.AppResources.GeneralDisplayAlertTitleInfo
                     , LorraZo.Resources.AppResources.GeneralDisplayAlertNotEvolutedServices
                     , LorraZo.Resources.AppResources.GeneralDisplayAlertBtnOK);
                    _userTapped = false;
                    return;
                }

                // This particular stored first and last name pair in demo mode gets an information
                // alert instead of the business search.
                if (App.IsDemo && Preferences.Get("UserProfileFirstName", "") == "visitor2000" && Preferences.Get("UserProfileLastName", "") == "2000visitor")
                {
                    await DisplayAlert(LorraZo.Resources.AppResources.GeneralDisplayAlertTitleInfo
                     , LorraZo.Resources.AppResources.GeneralDisplayAlertAccessForEvolutedServices
                     , LorraZo.Resources.AppResources.GeneralDisplayAlertBtnOK);
                    _userTapped = false;
                    return;
                }

                await Navigation.PushAsync(new SearchBusinessPage(), true);
                _userTapped = false;
            }
        }

        /// <summary>
        /// Makes sure the current user has a customer row for every locally known business. For
        /// each business it reads the user online and looks for a customer row with this UserId and
        /// BusinessId. If none exists, it creates one from the user's fields. A full sync runs only
        /// if at least one row was added.
        /// </summary>
        async Task AssociateCustomerToBusiness()
        {
            BusinessTable = await cloudService.GetTableAsync<Business>();
            var bit = await BusinessTable.ReadAllItemsAsync();

            // Set when any business needed a new row. It stays false when there are no businesses
            // or all rows exist.
            var IsAdded = false;
            if (bit.Count > 0)
            {
                foreach (var mybusiness in bit)
                {
                    try
                    {
                        // The user is re-read online for each business. An error for one business
                        // is reported and the loop moves on to the next.
                        UserTable = await cloudService.GetTableAsync<User>();
                        var UserIdToCust = Preferences.Get("UserId", "");
                        Models.User usertocust = await UserTable.ReadItemOnlineAsync(UserIdToCust);

                        var CustomerTable = await cloudService.GetTableAsync<Models.Customer>();
                        // The filter is applied in memory after reading every customer row, once
                        // per business.
                        IEnumerable<Models.Customer> cuitems = (await CustomerTable.ReadAllItemsAsync()).Where(i => i.UserId == UserIdToCust && i.BusinessId == mybusiness.Id);
                        if (cuitems.Count() == 0)
                        {
                            IsAdded = true;
                            var customer = new Models.Customer
                            {
                                BusinessId = mybusiness.Id,
                                UserId = usertocust.Id,
                                Firstname = usertocust.Firstname,
                                Lastname = usertocust.Lastname,
                                Fullname = usertocust.Fullname,
                                Email = usertocust.Email,
                                FiscalCode = usertocust.FiscalCode,
                                Phone = usertocust.Phone,
                                Address = usertocust.Address,
                                DeviceId = usertocust.DeviceId,
                                Image = usertocust.Image
                            };
                            // A new row copies identity, contact, image and DeviceId from the user
                            // record just read.
                            await CustomerTable.UpsertItemAsync(customer);
                        }
                    }
                    catch (Exception ex)
                    {
                        Crashes.TrackError(ex);
                    }
                }

                if (IsAdded)
                {
                    try
                    {
                        await Navigation.PushPopupAsync(loadingPage, true);
                        try
                        {
                            // The empty argument is passed as is, unlike the "appointment"
                            // argument used by the page's refresh sync.
                            await cloudService.SyncOfflineCacheAsync("");
                        }
                        catch { }

                        await Navigation.RemovePopupPageAsync(loadingPage, true);
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Removes the resume and connectivity subscriptions added in OnAppearing, so a hidden page
        /// neither syncs on resume nor animates its banner.
        /// </summary>
        protected override void OnDisappearing()
        {
            (Xamarin.Forms.Application.Current as App).OnResumeHandler -= Handle_OnResumeHandler;
            base.OnDisappearing();
            Connectivity.ConnectivityChanged -= Connectivity_ConnectivityChanged;
        }

        /// <summary>
        /// Keeps App.isInternetAccess current and animates the offline banner.
        /// </summary>
        private async void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            App.isInternetAccess = Connectivity.NetworkAccess == NetworkAccess.Internet;
            if (App.isInternetAccess == false)
            {
                lblInternetConnection.IsVisible = true;
                // When offline, the label is made visible before it slides to its place at offset
                // 0 over 750 ms.
                await lblInternetConnection.TranslateTo(0, 0, 750);
            }
            else
            {
                // When online, the label slides 100 units down over 750 ms and is hidden only
                // after the animation ends.
                await lblInternetConnection.TranslateTo(0, 100, 750);
                lblInternetConnection.IsVisible = false;
            }
        }

        private async void BottomBannerAction_Tapped(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new BusinessProfilePage());
        }

        /// <summary>
        /// Cell taps in month view are ignored, since that view is handled by the inline events.
        /// Otherwise the tapped time becomes App.ScheduleSelectedDate, and a null appointment (an
        /// empty cell) leads to the new-booking path.
        /// </summary>
        private void schedule_CellTapped(object sender, CellTappedEventArgs e)
        {
            var appschedule = (sender as SfSchedule);
            if (appschedule.ScheduleView == ScheduleView.MonthView)
            {
                return;
            }
            App.ScheduleSelectedDate = e.Datetime;
            var appointment = e.Appointment as CustomAppointment;
            Schedule_AppointmentAction(appointment);
        }

        /// <summary>
        /// Inline month taps go through the same handler, but do not update ScheduleSelectedDate
        /// here; Schedule_OnMonthInlineLoadedEvent sets it.
        /// </summary>
        private void Schedule_MonthInlineAppointmentTapped(object sender, MonthInlineAppointmentTappedEventArgs e)
        {
            var appointment = e.Appointment as CustomAppointment;
            Schedule_AppointmentAction(appointment);
        }

        /// <summary>
        /// Handles a tap: a null appointment starts a booking if the selected date is not in the
        /// past. An appointment whose CustomerId equals App.CodiceIPA offers only details. Any
        /// other non-empty CustomerId offers delete, edit, details and new. Exceptions are reported
        /// to crash tracking.
        /// </summary>
        private async void Schedule_AppointmentAction(CustomAppointment appointment)
        {
            try
            {
                var table = await cloudService.GetTableAsync<Appointment>();
                if (appointment != null)
                {
                    string action;
                    if (appointment.CustomerId == App.CodiceIPA)
                    {
                        // The sheet title is ServiceId with its first character upper-cased, so
                        // "visit" becomes "Visit".
                        action = await DisplayActionSheet(char.ToUpper(appointment.ServiceId[0]) + appointment.ServiceId.Substring(1),
                        LorraZo.Resources.AppResources.GeneralDisplayAlertBtnCancel, null,
                        LorraZo.Resources.AppResources.HomeScheduleDisplayActionSheetDetailsAction);
                    }
                    else if (appointment.CustomerId != "")
                    {
                        action = await DisplayActionSheet(LorraZo.Resources.AppResources.HomeScheduleDisplayActionSheetEditTitle,
                        LorraZo.Resources.AppResources.GeneralDisplayAlertBtnCancel,
                        LorraZo.Resources.AppResources.HomeScheduleDisplayActionSheetDeleteAction,
                        LorraZo.Resources.AppResources.HomeScheduleDisplayActionSheetEditAction,
                        LorraZo.Resources.AppResources.HomeScheduleDisplayActionSheetDetailsAction,
                        LorraZo.Resources.AppResources.HomeScheduleDisplayActionSheetNewAction);
                    }
                    else
                    {
                        // An appointment with an empty CustomerId opens no sheet at all.
                        return;
                    }

                    // The full row is read by AppointmentId before the chosen action is checked,
                    // so it is read even when the sheet is cancelled.
                    Appointment appointmentItem = await table.ReadItemAsync(appointment.AppointmentId);
                    if (action == LorraZo.Resources.AppResources.HomeScheduleDisplayActionSheetDeleteAction)
                    {
                        // The inline-loaded handler is detached while the delete and refresh run,
                        // and re-attached afterwards.
                        schedule.OnMonthInlineLoadedEvent -= Schedule_OnMonthInlineLoadedEvent;
                        // Notifications are sent only for appointments starting at or after the
                        // current minute. At 10:30:45 the cutoff is 10:30:00, so an appointment at
                        // 10:30 still notifies, while one at 10:29 is deleted silently.
                        if (appointmentItem.StartDate >= new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, DateTime.Now.Minute, 0))
                        {
                            IDictionary<string, string> dictmsg = new Dictionary<string, string>();

                            var client = new MobileServiceClient(App.ApplicationURLTenant);
                            ResultViewModel result = new ResultViewModel();

                            // Business and Admin users are prompted for an optional note, then
                            // notify the customer. The note is wrapped in ** for markdown and the
                            // asterisks are stripped for the push message.
                            if (App.IsBusinessRole || Preferences.Get("Role", "") == RoleType.Admin)
                            {
                                if (_userTapped) { return; }
                                _userTapped = true;
                                var deleteNote = await DisplayPromptAsync(LorraZo.Resources.AppResources.HomeScheduleDeleteNoteTitle,
                                LorraZo.Resources.AppResources.HomeScheduleDeleteNoteMessage,
                                LorraZo.Resources.AppResources.GeneralDisplayAlertBtnOK,
                                LorraZo.Resources.AppResources.GeneralDisplayAlertNoNote);
                                _userTapped = false;
                                var note = "";
                                // A blank or cancelled prompt leaves the note empty, so neither
                                // message gets a note line.
                                if (!string.IsNullOrWhiteSpace(deleteNote))
                                {
                                    note = LorraZo.Resources.AppResources.GeneralLabelNote + ": **" + deleteNote + "**.";
                                }

                                // The customer row supplies the DeviceId and email; nulls become
                                // empty strings.
                                var customertable = await cloudService.GetTableAsync<Customer>();
                                var customer = await customertable.ReadItemAsync(appointmentItem.CustomerId);

                                dictmsg.Add("sender", "");
                                dictmsg.Add("title", LorraZo.Resources.AppResources.HomeSchedulesMessageDeletedAppointment);
                                dictmsg.Add("message", appointmentItem.StartDate.ToString("f") + ": " + appointmentItem.BusinessName + " [" + appointmentItem.ServiceName + "] " + note.Replace("**", ""));
                                dictmsg.Add("deviceid", customer.DeviceId ?? "");
                                dictmsg.Add("phone", "");
                                dictmsg.Add("email", customer.Email ?? "");
                                // The IO message is sent only when the customer has a fiscal code,
                                // which is upper-cased.
                                if (!string.IsNullOrWhiteSpace(customer.FiscalCode))
                                {
                                    IDictionary<string, string> dictio = new Dictionary<string, string>();
                                    dictio.Add("subject", LorraZo.Resources.AppResources.HomeSchedulesMessageDeletedAppointment);
                                    dictio.Add("markdown", "# " + LorraZo.Resources.AppResources.GeneralLabelDeniedAppointment + "\n\n" + LorraZo.Resources.AppResources.GeneralLabelOffice + ": **" + appointmentItem.BusinessName + "**\n\n" + LorraZo.Resources.AppResources.GeneralLabelService + ": **" + appointmentItem.ServiceName + "**\n\n" + note);
                                    // The due date is the start time in UTC, formatted as
                                    // year-month-day, 'T', hours:minutes:seconds.milliseconds and
                                    // a trailing 'Z'.
                                    dictio.Add("duedate", appointmentItem.StartDate.ToUniversalTime().ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fff'Z'"));
                                    dictio.Add("fiscalcode", customer.FiscalCode.ToUpper());
                                    dictio.Add("apiokey", App.ApiIoKey);
                                    result = await client.InvokeApiAsync<ResultViewModel>("IO", System.Net.Http.HttpMethod.Get, dictio);
                                }
                            }
                            else
                            {
                                // A customer-side delete notifies the business. The deviceid
                                // parameter is the text prefix followed by the appointment's
                                // BusinessId.
                                dictmsg.Add("sender", "");
                                dictmsg.Add("title", LorraZo.Resources.AppResources.HomeSchedulesMessageDeletedAppointment);
                                dictmsg.Add("message", appointmentItem.StartDate.ToString("f") + ": " + appointmentItem.CustomerName + " [" + appointmentItem.ServiceName + "]");
                                dictmsg.Add("deviceid", "GetDevicesIdFromBusinessId=" + appointmentItem.BusinessId);
                                dictmsg.Add("phone", "");
                                dictmsg.Add("email", "");
                            }

                            // Both branches end with this Notification call, sent as GET with the
                            // dictionary as query parameters; the result is not examined.
                            result = await client.InvokeApiAsync<ResultViewModel>("Notification", System.Net.Http.HttpMethod.Get, dictmsg);
                        }

                        // The row is deleted whether or not notifications were sent. Refresh then
                        // rebuilds the view from the local table before the full sync pushes the
                        // deletion.
                        await table.DeleteItemAsync(appointmentItem);
                        await Refresh();

                        schedule.OnMonthInlineLoadedEvent += Schedule_OnMonthInlineLoadedEvent;

                        try
                        {
                            await Navigation.PushPopupAsync(loadingPage, true);
                            try
                            {
                                await cloudService.SyncOfflineCacheAsync("");
                            }
                            catch { }

                            await Navigation.RemovePopupPageAsync(loadingPage, true);
                        }
                        catch { }
                    }
                    else if (action == LorraZo.Resources.AppResources.HomeScheduleDisplayActionSheetEditAction)
                    {
                        // Edit loads the customer locally. Business users read the service
                        // locally; others read it online and stop with an error if it comes back
                        // null.
                        var customertable = await cloudService.GetTableAsync<Customer>();
                        Customer customer = await customertable.ReadItemAsync(appointment.CustomerId);

                        var stable = await cloudService.GetTableAsync<Service>();

                        Service serviceid;
                        if (App.IsBusinessRole)
                        {
                            serviceid = await stable.ReadItemAsync(appointment.ServiceId);
                        }
                        else
                        {
                            serviceid = await stable.ReadItemOnlineAsync(appointment.ServiceId);
                            if (serviceid == null)
                            {
                                await DisplayAlert(LorraZo.Resources.AppResources.GeneralDisplayAlertTitleError
                                    , LorraZo.Resources.AppResources.GeneralDisplayErrorTryAgain
                                    , LorraZo.Resources.AppResources.GeneralDisplayAlertBtnOK);
                                return;
                            }
                        }

                        await Navigation.PushModalAsync(new NavigationPage(new BookingFromBusinessPage(customer, serviceid, appointmentItem)));
                    }
                    else if (action == LorraZo.Resources.AppResources.HomeScheduleDisplayActionSheetDetailsAction)
                    {
                        // Details for an App.CodiceIPA appointment opens App.CdPortal followed by
                        // Notes, which Refresh filled with the CustomerName. Other appointments
                        // show the subject and start and end times.
                        if (appointment.CustomerId == App.CodiceIPA)
                        {
                            await Launcher.OpenAsync(new Uri(App.CdPortal + appointment.Notes));
                        }
                        else if (appointment.CustomerId != "")
                        {
                            string msg = appointment.Subject + Environment.NewLine + appointment.StartTime.ToString() + " - " + appointment.EndTime.ToString();
                            await DisplayAlert(LorraZo.Resources.AppResources.HomeScheduleDisplayActionSheetDetailsAction, msg, LorraZo.Resources.AppResources.GeneralDisplayAlertBtnOK);
                        }

                    }
                    else if (action == LorraZo.Resources.AppResources.HomeScheduleDisplayActionSheetNewAction)
                    {
                        // Reuses the add-button logic with placeholder arguments. It is async
                        // void, so this method does not wait for it.
                        BtnAddAppointment_Clicked(new object(), new EventArgs());
                    }
                }
                else
                {
                    // Only dates before today's midnight are refused. Yesterday at 23:00 is
                    // earlier than today at 00:00 and gets the alert; any time today passes.
                    if (App.ScheduleSelectedDate < new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0))
                    {
                        await DisplayAlert(LorraZo.Resources.AppResources.GeneralDisplayAlertTitleAlert,
                        LorraZo.Resources.AppResources.HomeScheduleDisplayAlertPreviousDateNow,
                        LorraZo.Resources.AppResources.GeneralDisplayAlertBtnOK);
                        return;
                    }

                    BtnAddAppointment_Clicked(new object(), new EventArgs());
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Cycles the view from Month to Day to Week and back to Month, based on the stored choice.
        /// A stored value outside these three changes nothing.
        /// </summary>
        private void BtnScheduleView_Clicked(object sender, EventArgs e)
        {
            if (_userTapped) { return; }
            _userTapped = true;
            if (Preferences.Get("ScheduleSelectionView", 0) == (int)ScheduleSelectionView.Month)
            {
                SetScheduleView(ScheduleSelectionView.Day);
            }
            else if (Preferences.Get("ScheduleSelectionView", 0) == (int)ScheduleSelectionView.Day)
            {
                SetScheduleView(ScheduleSelectionView.Week);
            }
            else if (Preferences.Get("ScheduleSelectionView", 0) == (int)ScheduleSelectionView.Week)
            {
                SetScheduleView(ScheduleSelectionView.Month);
            }
            _userTapped = false;
        }

        /// <summary>
        /// Persists the choice and sets both the control view and the button icon. A value outside
        /// the three views is stored but changes neither.
        /// </summary>
        private void SetScheduleView(ScheduleSelectionView selection)
        {
            Preferences.Set("ScheduleSelectionView", (int)selection);
            if (selection == ScheduleSelectionView.Day)
            {
                schedule.ScheduleView = ScheduleView.DayView;
                BtnScheduleView.IconImageSource = "scheduleday_button.png";
            }
            else if (selection == ScheduleSelectionView.Week)
            {
                schedule.ScheduleView = ScheduleView.WeekView;
                BtnScheduleView.IconImageSource = "scheduleweek_button.png";
            }
            else if (selection == ScheduleSelectionView.Month)
            {
                schedule.ScheduleView = ScheduleView.MonthView;
                BtnScheduleView.IconImageSource = "schedule_button.png";
            }
        }

        /// <summary>
        /// In day view the first visible date becomes App.ScheduleSelectedDate. Errors such as an
        /// empty date list are ignored.
        /// </summary>
        private void Schedule_VisibleDatesChangedEvent(object sender, VisibleDatesChangedEventArgs args)
        {
            if ((sender as SfSchedule).ScheduleView == ScheduleView.DayView)
            {
                try
                {
                    App.ScheduleSelectedDate = args.visibleDates[0].Date;
                }
                catch { }
            }
        }

        /// <summary>
        /// Runs when the month inline area loads. It records the selected date, styles the inline
        /// list and chooses the inline view. If appointments exist, the inline view is removed so
        /// the list shows. If the list is empty, or the workaround flag is set, a new-appointment
        /// button is shown instead. With a null list and the flag off, the inline view is left
        /// unchanged.
        /// </summary>
        private void Schedule_OnMonthInlineLoadedEvent(object sender, MonthInlineLoadedEventArgs args)
        {
            try
            {
                App.ScheduleSelectedDate = args.selectedDate;

                MonthInlineViewStyle monthInlineViewStyle = new MonthInlineViewStyle
                {
                    BackgroundColor = Color.FromHex(App.BackgroundColor),
                    TimeTextFormat = "hh:mm"
                };
                // The inline time format is switched when App.IsTwelveHourFormat is true.
                if (App.IsTwelveHourFormat)
                {
                    monthInlineViewStyle.TimeTextFormat = "HH:mm";
                }

                args.monthInlineViewStyle = monthInlineViewStyle;

                // A null appointment collection stays null, which keeps it apart from an empty one
                // in the checks below.
                var appointmentsList = args.appointments != null ? args.appointments.Cast<ScheduleAppointment>().ToList() : null;

                // Example: an empty list, or a null list after Refresh found zero rows, both show
                // the button; a null list with existing rows does not.
                if (appointmentsList != null && appointmentsList.Count > 0)
                {
                    schedule.InlineView = null;
                }
                else if (appointmentsList != null || ShowInLineButtonWorkaround)
                {
                    Button inlineButton = new Button()
                    {
                        Text = LorraZo.Resources.AppResources.BookingFromBusinessPageMessageNewAppointment,
                        TextColor = Color.Gray,
                        BackgroundColor = Color.FromHex(App.BackgroundColor),
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    };
                    // The button starts the null-appointment path, which checks the selected date
                    // before opening the booking flow.
                    inlineButton.Clicked += (object s, EventArgs e) =>
                    {
                        Schedule_AppointmentAction(null);
                    };
                    schedule.InlineView = inlineButton;
                }
            }
            catch (Exception ex)
            {
                // Any exception while building the view also falls back to the new-appointment
                // button.
                Button inlineButton = new Button()
                {
                    Text = LorraZo.Resources.AppResources.BookingFromBusinessPageMessageNewAppointment,
                    TextColor = Color.Gray,
                    BackgroundColor = Color.FromHex(App.BackgroundColor),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                };
                inlineButton.Clicked += (object s, EventArgs e) =>
                {
                    Schedule_AppointmentAction(null);
                };
                schedule.InlineView = inlineButton;
            }
        }

        /// <summary>
        /// Writes a role to the user row online and then stores it locally. Without internet it
        /// does nothing. If the read or update fails, the error is reported and the stored role is
        /// left unchanged.
        /// </summary>
        private async Task SetRole(string role)
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {
                    UserTable = cloudService.GetTable<Models.User>();

                    var user_id = Preferences.Get("UserId", "");
                    // A null user leaves both the server row and the stored role untouched.
                    var user = await UserTable.ReadItemOnlineAsync(user_id);
                    if (user != null)
                    {
                        user.Role = role;
                        await UserTable.UpdateItemOnlineAsync(user);
                        // The preference is updated only after the online update succeeds, so
                        // local and server roles change together.
                        Preferences.Set("Role", role);
                    }
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                }
            }
        }
    }
}
