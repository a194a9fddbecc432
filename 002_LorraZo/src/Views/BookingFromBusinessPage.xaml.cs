/*
 * Lets a user pick a free time slot for one service on one day, then saves it as a new or edited
 * appointment. When the page appears, it syncs the offline cache under a loading popup. Refresh
 * then loads the calendars, the business and the appointments, and turns each opening period of
 * the chosen weekday into service-length slots with their remaining capacity. Tapping a slot
 * stores it in availability and enables BtnSave. BtnSave_Clicked upserts the appointment, sends
 * notifications and replaces the main page. Changing the date refreshes the slots, which also
 * clears the selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Itenso.TimePeriod;
using Rg.Plugins.Popup.Extensions;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LorraZo.Abstractions;
using LorraZo.Helpers;
using LorraZo.Models;
using LorraZo.Resources;
using Microsoft.AppCenter.Crashes;
using Microsoft.WindowsAzure.MobileServices;
using LorraZo.Views;

namespace LorraZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BookingFromBusinessPage
    {
        /// <summary>
        /// Guard flag shared by the tap and save handlers; while a save is running it makes further
        /// taps and saves return at once.
        /// </summary>
        private bool _userTapped = false;
        private ICloudService cloudService;
        public Appointment Appointment { get; set; }

        public Service Service { get; set; }

        public Customer Customer { get; set; }

        public Business Business { get; set; }

        public ICollection<Calendar> Calendars { get; set; }

        public ICollection<Appointment> Appointments { get; set; }

        /// <summary>
        /// Slot picked in the list; null means nothing is chosen, and BtnSave_Clicked takes the
        /// appointment's start and end from it.
        /// </summary>
        Availability availability { get; set; }

        ObservableRangeCollection<Availability> availabilities;
        public ObservableRangeCollection<Availability> Availabilities
        {
            // Created on first read, so Refresh can call Clear and Add without a null check.
            get { return availabilities ?? (availabilities = new ObservableRangeCollection<Availability>()); }
            set
            {
                if (availabilities != value)
                {
                    availabilities = value;
                }
            }
        }

        /// <summary>
        /// One popup instance is reused for both the sync on appearing and the sync after saving.
        /// </summary>
        LoadingPopup loadingPage = new LoadingPopup();

        public BookingFromBusinessPage(Customer c, Service s, Appointment a)
        {
            InitializeComponent();

            cloudService = ServiceLocator.Instance.Resolve<ICloudService>();

            // A non-null appointment means editing: its Id is reused on save and its start date
            // opens the picker.
            Appointment = a;

            Customer = c;

            Service = s;

            DayDateSelection.MinimumDate = DateTime.Today;

            if (Appointment == null)
            {
                DayDateSelection.Date = App.ScheduleSelectedDate;
            }
            else
            {
                DayDateSelection.Date = Appointment.StartDate;
            }

            // The shared date is reset after being read, so a later page opened without a chosen
            // date starts from today.
            App.ScheduleSelectedDate = DateTime.Today;
                        
            // Stays disabled until a slot is tapped in the list.
            BtnSave.IsEnabled = false;
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();

            await Navigation.PushPopupAsync(loadingPage);

            try
            {
                // A sync failure is swallowed so the page still builds slots from whatever data
                // the tables already hold.
                await this.cloudService.SyncOfflineCacheAsync("");
            }
            catch
            {

            }

            await Navigation.RemovePopupPageAsync(loadingPage);

            // Runs on every appearance, so returning to the page rebuilds the slot list.
            await Refresh();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        async Task Refresh()
        {
            try
            {

                var BusinessTable = await this.cloudService.GetTableAsync<Business>();

                var CalendarTable = await this.cloudService.GetTableAsync<Calendar>();

                // Business users read the local tables; others query the server, with the
                // calendars limited to the service's business by an OData filter in which single
                // quotes are doubled.
                if (App.IsBusinessRole)
                {
                    Calendars = await CalendarTable.ReadAllItemsAsync();

                    Business = await BusinessTable.ReadItemAsync(Service.BusinessId);
                }
                else
                {
                    var where = "$filter=BusinessId eq '" + (Service.BusinessId ?? "").Replace("'", "''") + "'";

                    Calendars = await CalendarTable.ReadFilteredItemsOnlineAsync(where);

                    Business = await BusinessTable.ReadItemOnlineAsync(Service.BusinessId);
                }

                Appointments = await (await this.cloudService.GetTableAsync<Appointment>()).ReadAllItemsAsync();

                var DateWhere = DayDateSelection.Date;

                var day = DateWhere.DayOfWeek;

                var ServiceCapacity = Service.Capacity; //Numero di prenotazioni da poter effettuare

                var BusinessResources = Business.Resources; //Numero di risorse. Postazioni pc ad esempio

                // Grace period after a slot starts: for a 30 minute service it is 6 minutes, so a
                // 10:00 slot is still offered until 10:06.
                double Interval = Service.Duration * 0.2; //in minutes; //20 % della durata del servizio

                int SlotCapacity = 0;

                // Zero resources puts no limit from the business, so only the service capacity
                // counts; with 2 resources and capacity 5 the slot capacity is 2.
                if (BusinessResources == 0)
                {
                    SlotCapacity = ServiceCapacity;
                }
                else
                {
                    SlotCapacity = Math.Min(BusinessResources, ServiceCapacity);
                }

                Availabilities.Clear();

                // The slots are those of the day shown now, so one chosen on another day is dropped.
                availability = null;

                BtnSave.IsEnabled = false;

                // Keeps appointments of the same business, whatever their service, that start and
                // end within the chosen day, so every service of the business counts against the
                // slot capacity; appointments crossing midnight are left out.
                Appointments = Appointments.Where(i => i.BusinessId == Service.BusinessId && i.StartDate >= new DateTime(DateWhere.Year, DateWhere.Month, DateWhere.Day, 0, 0, 0) && i.EndDate <= new DateTime(DateWhere.Year, DateWhere.Month, DateWhere.Day, 23, 59, 59)).ToList();

                // The message starts as not working and switches to no availability as soon as the
                // day has any calendar period, so an empty list tells a closed day from a full
                // one.
                var msg = AppResources.BookingFromBusinessPageMessageNotWorking;

                imagenobooking.Source = "noworkingslots";

                // Only periods for the picker's weekday are used, sorted by start time so the
                // slots are added in time order.
                foreach (var item in Calendars.OrderBy(o => o.StartTime).Where(i => i.DayOfWeek == (int)day))
                {
                    msg = AppResources.BookingFromBusinessPageMessageNotAvailability;

                    imagenobooking.Source = "noavailableslots";

                    // Steps by the service duration and stops when a slot would end past the
                    // period: for 09:00 to 12:00 and 60 minutes it yields 09:00, 10:00 and 11:00,
                    // and at 12:00 the end 13:00 breaks the loop.
                    for (var time = item.StartTime; time <= item.EndTime; time = time.Add(TimeSpan.FromMinutes(Service.Duration)))
                    {
                        var addMinutes = TimeSpan.FromMinutes(Service.Duration);

                        var newTime = time.Add(addMinutes);

                        if (newTime > item.EndTime)
                            break;

                        // The slot is placed on the chosen date using only the hours and minutes
                        // of the calendar times.
                        var requestedTimePeriod = new TimeRange(new DateTime(DateWhere.Year, DateWhere.Month, DateWhere.Day, time.Hours, time.Minutes, 0), new DateTime(DateWhere.Year, DateWhere.Month, DateWhere.Day, newTime.Hours, newTime.Minutes, 0));

                        var overlaps = 0;

                        // Counts each appointment of the day whose range overlaps the slot;
                        // seconds are dropped from both ends so the comparison is by minute.
                        foreach (var itemb in Appointments)
                        {
                            var appointmenttimePeriod = new TimeRange(new DateTime(itemb.StartDate.Year, itemb.StartDate.Month, itemb.StartDate.Day, itemb.StartDate.Hour, itemb.StartDate.Minute, 0), new DateTime(itemb.EndDate.Year, itemb.EndDate.Month, itemb.EndDate.Day, itemb.EndDate.Hour, itemb.EndDate.Minute, 0));

                            var appointmentOverlaps = appointmenttimePeriod.OverlapsWith(requestedTimePeriod);

                            if (appointmentOverlaps)
                                overlaps = overlaps + 1;
                        }

                        var startappointment = new DateTime(DateWhere.Year, DateWhere.Month, DateWhere.Day, time.Hours, time.Minutes, 0);

                        var endappointment = new DateTime(DateWhere.Year, DateWhere.Month, DateWhere.Day, newTime.Hours, newTime.Minutes, 0);

                        // A slot is offered while fewer overlapping appointments than its capacity
                        // exist and its start plus the grace period is still in the future;
                        // Remaining is the free places, so capacity 3 with 1 overlap leaves 2.
                        if (overlaps < SlotCapacity)
                        {
                            if ((startappointment.AddMinutes(Interval).Ticks > DateTime.Now.Ticks))
                            {
                                var Remaining = (SlotCapacity - overlaps);

                                Availabilities.Add(new Availability()
                                {
                                    StartTime = startappointment,
                                    EndTime = endappointment,
                                    StartTimeLabel = startappointment.ToString("HH\\:mm"),
                                    EndTimeLabel = endappointment.ToString("HH\\:mm"),
                                    Remaining = Remaining,
                                    Capacity = SlotCapacity
                                });
                            }
                        }
                    }

                }

                // The empty area and the list are shown in turn, so exactly one of them is
                // visible.
                listView.ItemsSource = Availabilities;

                NoItemsArea.IsVisible = this.Availabilities.Count <= 0;

                listView.IsVisible = !NoItemsArea.IsVisible;

                LabelNotAvailability.Text = msg;

            }
            catch (Exception ex)
            {
                // Errors show a generic alert and are reported with the role and the step that
                // failed.
                await DisplayAlert(AppResources.GeneralDisplayAlertTitleError, AppResources.GeneralDisplayErrorTryAgain, AppResources.GeneralDisplayAlertBtnOK);

                Crashes.TrackError(ex, new Dictionary<string, string> { { "IsBusinessRole", App.IsBusinessRole.ToString() }, { "Event", "BookingFromBusinessPage" }, { "Sub-event", "Refresh" } });
            }
        }

        void listView_ItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            if (_userTapped)
                return;

            _userTapped = true;

            try
            {
                // The tapped item becomes the selection, and saving is enabled only when it is not
                // null.
                availability = (Availability)e.ItemData;

                BtnSave.IsEnabled = (availability != null);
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

        async void DayDateSelection_Unfocused(object sender, FocusEventArgs e)
        {
            // Reloads the slots for the date left in the picker.
            await Refresh();
        }

        async void BtnSave_Clicked(object sender, EventArgs e)
        {
            if (_userTapped)
                return;

            if (availability == null)
            {
                BtnSave.IsEnabled = true;

                return;
            }

            // Declining the confirmation returns before the guard is set, leaving the page as it
            // was.
            if (!await DisplayAlert(AppResources.GeneralDisplayAlertTitleInfo, AppResources.GeneralActionConfirmSelection, AppResources.GeneralDisplayAlertBtnYes, AppResources.GeneralDisplayAlertBtnNo))
                return;

            _userTapped = true;

            try
            {
                string id = null;

                // With an Id from the edited appointment the upsert updates that record; with null
                // it creates a new one.
                if (Appointment != null)
                    id = Appointment.Id;

                var _Appointment = new Appointment()
                {
                    Id = id,
                    BusinessId = Business.Id,
                    BusinessName = Business.Businessname,
                    CustomerId = Customer.Id,
                    CustomerName = Customer.Fullname,
                    ServiceId = Service.Id,
                    ServiceName = Service.ServiceName,
                    StartDate = availability.StartTime,
                    EndDate = availability.EndTime,
                    Color = Service.Color
                };

                var result = await (await this.cloudService.GetTableAsync<Appointment>()).UpsertItemAsync(_Appointment);

                IDictionary<string, string> negotiationPayload = new Dictionary<string, string>();

                // Business users notify the customer by device and email; customers send the
                // business id in a prefixed deviceid value and leave email empty.
                if (App.IsBusinessRole)
                {
                    negotiationPayload.Add("sender", "");
                    negotiationPayload.Add("title", AppResources.BookingFromBusinessPageMessageConfirmAppointment);
                    negotiationPayload.Add("message", availability.StartTime.ToString("f") + ": " + Business.Businessname + " [" + Service.ServiceName + "]");
                    negotiationPayload.Add("deviceid", Customer.DeviceId ?? "");
                    negotiationPayload.Add("phone", "");
                    negotiationPayload.Add("email", Customer.Email ?? "");
                }
                else
                {
                    negotiationPayload.Add("sender", "");
                    negotiationPayload.Add("title", AppResources.BookingFromBusinessPageMessageNewAppointment);
                    negotiationPayload.Add("message", availability.StartTime.ToString("f") + ": " + Customer.Fullname + " [" + Service.ServiceName + "]");
                    negotiationPayload.Add("deviceid", "GetDevicesIdFromBusinessId=" + Business.Id);
                    negotiationPayload.Add("phone", "");
                    negotiationPayload.Add("email", "");
                }


                // Notifications go through a custom API on the tenant URL, with the payload passed
                // as parameters of a GET.
                var client = new MobileServiceClient(App.ApplicationURLTenant);

                var resultNotification = await client.InvokeApiAsync<ResultViewModel>("Notification", HttpMethod.Get, negotiationPayload);

                await Navigation.PushPopupAsync(loadingPage);

                try
                {
                    // After saving, the cache is synced again, and as on appearing a failure here
                    // is ignored.
                    await this.cloudService.SyncOfflineCacheAsync("");
                }
                catch
                {

                }

                await Navigation.RemovePopupPageAsync(loadingPage);

                // A message is sent through the IO API only for customers with a fiscal code, due
                // at the appointment start.
                if (!string.IsNullOrWhiteSpace(Customer.FiscalCode))
                {
                    IDictionary<string, string> negotiationPayloadIO = new Dictionary<string, string>();
                    
                    negotiationPayloadIO.Add("subject", AppResources.BookingFromBusinessPageMessageNewAppointment);
                    negotiationPayloadIO.Add("markdown", "# " + AppResources.GeneralLabelConfirmAppointment + "\n\n" + AppResources.GeneralLabelOffice + ": **" + Business.Businessname + "** " + AppResources.GeneralLabelService +": **" + Service.ServiceName +"**\n\n" + AppResources.GeneralLabelAccessReservedTo+ ": **" + Customer.Fullname + "**.");
                    // The due date is the start in UTC, formatted as ISO 8601 with milliseconds
                    // and a Z suffix.
                    negotiationPayloadIO.Add("duedate", _Appointment.StartDate.ToUniversalTime().ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fff'Z'"));
                    negotiationPayloadIO.Add("fiscalcode", Customer.FiscalCode);
                    negotiationPayloadIO.Add("apiokey", App.ApiIoKey);

                    var resultIO = await client.InvokeApiAsync<ResultViewModel>("IO", HttpMethod.Get, negotiationPayloadIO);
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);

                await DisplayAlert(AppResources.GeneralDisplayAlertTitleError, AppResources.GeneralDisplayErrorTryAgain, AppResources.GeneralDisplayAlertBtnOK);
            }
            finally
            {
                // On success or failure, after any error alert, the guard is cleared and the app
                // switches to a new shell, discarding this page.
                _userTapped = false;

                Application.Current.MainPage = new AppShell();
            }
            
        }

        async void BtnClose_Clicked(object sender, EventArgs e)
        {
            // Closes the page without saving.
            await Navigation.PopModalAsync();
        }

        void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // Opens the picker from a tap; when it loses focus, DayDateSelection_Unfocused reloads
            // the slots.
            DayDateSelection.Focus();

            return;
        }
    }
}
