/*
 * Shows and edits weekly opening hours as time slots grouped by weekday. Refresh loads the stored
 * Calendar rows from the cloud table into LocalCalendars, one row per slot, and gives every day
 * without a slot a closed 00:00–23:59 placeholder, so each day has at least one row to group
 * under. The add and delete handlers change only LocalCalendars, swapping that placeholder in and
 * out, while BtnSave_Clicked validates the slots, replaces the stored rows with the open ones and
 * syncs. The shared _userTapped flag stops these handlers from running again while one is in
 * progress.
 */
using LorraZo.Abstractions;
using LorraZo.Helpers;
using LorraZo.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Itenso.TimePeriod;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LorraZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CalendarListPage : ContentPage
    {
        /// <summary>
        /// Set while a tap handler runs, so a second tap on add, delete or save returns at once
        /// instead of editing LocalCalendars or writing the table twice.
        /// </summary>
        bool _userTapped;

        /// <summary>
        /// Rows read from the cloud table by the last Refresh; here they are only used to build
        /// LocalCalendars.
        /// </summary>
        public ICollection<Models.Calendar> Calendars { get; set; }
        /// <summary>
        /// Resolved once in the constructor; supplies the Calendar table and the offline sync.
        /// </summary>
        private ICloudService cloudService;

        public CalendarListPage()
        {
            InitializeComponent();

            // The save button is labelled with the close text.
            BtnSave.Text = LorraZo.Resources.AppResources.GeneralActionClose;
            cloudService = ServiceLocator.Instance.Resolve<ICloudService>();
        }


        ObservableCollection<LocalCalendar> localCalendars;

        /// <summary>
        /// Created lazily on first read; the setter only swaps the reference and raises no change
        /// notice, so the list keeps whatever collection was last given to ItemsSource.
        /// </summary>
        public ObservableCollection<LocalCalendar> LocalCalendars
        {
            get { return localCalendars ?? (localCalendars = new ObservableCollection<LocalCalendar>()); }
            set
            {
                if (localCalendars != value)
                {
                    localCalendars = value;
                }
            }
        }
        /// <summary>
        /// Popup shown over the page while the offline cache syncs after a save.
        /// </summary>
        private LoadingPopup loadingPage = new LoadingPopup();
        /// <summary>
        /// Reads every stored Calendar row and rebuilds LocalCalendars in the culture's week order.
        /// Days with stored rows get one open, non-editable row per slot; other days get a single
        /// closed 00:00–23:59 placeholder, so the day still appears as a group.
        /// </summary>
        async Task Refresh()
        {
            var cloudCalendarTable = await cloudService.GetTableAsync<Models.Calendar>();

            this.Calendars = await cloudCalendarTable.ReadAllItemsAsync();
            // Rebuilt on every appearance, so the rows and the grouping of an earlier one go first.
            LocalCalendars.Clear();
            listView.DataSource.GroupDescriptors.Clear();
            // The week starts at the culture's first day. With Monday (1), n runs from 1 to 7 and
            // 7 wraps to 0, giving Monday through Sunday; with Sunday (0) no wrap is needed.
            int firstday = (int)Thread.CurrentThread.CurrentCulture.DateTimeFormat.FirstDayOfWeek;
            for (int n = firstday; n < 7 + firstday; n++)
            {
                int d = n;
                if (d > 6)
                {
                    d-=7;
                }
                DayOfWeek dayofweek = (DayOfWeek)d;
                if (Calendars.Where(i => i.DayOfWeek == (int)dayofweek).Count() > 0)
                {
                    foreach (var item in Calendars.Where(i => i.DayOfWeek == (int)dayofweek))
                    {
                        LocalCalendars.Add(new LocalCalendar { DayOfWeek = (int)dayofweek, DayOfWeekName = DateTimeFormatInfo.CurrentInfo.GetDayName(dayofweek).ToUpper(), StartTime = item.StartTime, EndTime = item.EndTime, IsOpen = true, IsEditable = false });
                    }
                }
                else
                {
                    LocalCalendars.Add(new LocalCalendar { DayOfWeek = (int)dayofweek, DayOfWeekName = DateTimeFormatInfo.CurrentInfo.GetDayName(dayofweek).ToUpper(), StartTime = TimeSpan.Parse("00:00"), EndTime = TimeSpan.Parse("23:59"), IsOpen = false, IsEditable = false });
                }
            }

            // Grouping by the uppercase day name makes the add button's group key match what
            // GetEnumDayFromString compares against.
            listView.DataSource.GroupDescriptors.Add(new Syncfusion.DataSource.GroupDescriptor() { PropertyName = "DayOfWeekName" });
            listView.ItemsSource = LocalCalendars;
        }
        /// <summary>
        /// Runs on every appearance, so edits that were not saved are replaced by the stored rows.
        /// </summary>
        protected async override void OnAppearing()
        {
            base.OnAppearing();
            await Refresh();
        }
        /// <summary>
        /// Adds a slot to the day whose group button was tapped, found from the group key. A day
        /// holding only its closed placeholder first copies the previous day's open slots, or gets
        /// 08:00–18:00 when that day has none. Any other day gets a slot that starts at its latest
        /// open end time and lasts one hour.
        /// </summary>
        private async void btnAddTimeline_Clicked(object sender, EventArgs e)
        {
            if (_userTapped)
                return;
            _userTapped = true;
            try
            {

                string daystring = ((Syncfusion.DataSource.Extensions.GroupResult)((Button)sender).CommandParameter).Key.ToString();
                DayOfWeek day = GetEnumDayFromString(daystring);
                if (LocalCalendars.Where(i => !i.IsOpen && i.DayOfWeek == (int)day).Count() == 1)
                {
                    // The previous day wraps Sunday (0) to Saturday (6), as Yesterday does.
                    int d = (int)day - 1;
                    if (d < 0)
                    {
                        d = 6;
                    }
                    DayOfWeek dayprev = (DayOfWeek)d;
                    IEnumerable<LocalCalendar> list = LocalCalendars.Where(i => i.DayOfWeek == (int)dayprev && i.IsOpen);
                    if (list.Count() > 0)
                    {
                        // ToList takes a snapshot, because the loop adds to the same collection
                        // the query reads.
                        foreach (var item in list.ToList())
                        {
                            LocalCalendars.Add(new LocalCalendar { DayOfWeek = (int)day, DayOfWeekName = DateTimeFormatInfo.CurrentInfo.GetDayName(day).ToUpper(), StartTime = item.StartTime, EndTime = item.EndTime, IsOpen = true, IsEditable = false });

                        }
                    }
                    else
                    {
                        TimeSpan starttime = TimeSpan.Parse("08:00");
                        TimeSpan endtime = TimeSpan.Parse("18:00");
                        if (starttime != TimeSpan.Parse("08:00"))
                        {
                            endtime = starttime + TimeSpan.FromHours(1);
                        }
                        if (endtime < TimeSpan.Parse("23:59"))
                        {
                            LocalCalendars.Add(new LocalCalendar { DayOfWeek = (int)day, DayOfWeekName = DateTimeFormatInfo.CurrentInfo.GetDayName(day).ToUpper(), StartTime = starttime, EndTime = endtime, IsOpen = true, IsEditable = false });
                        }
                    }
                }
                else
                {
                    var getList = LocalCalendars.Where(i => i.DayOfWeek == (int)day);
                    // The search starts at 08:00, so only open slots ending later count. Example:
                    // open slots ending at 12:00 and 17:30 give a new 17:30–18:30 slot; if none
                    // ends after 08:00, the default 08:00–18:00 is used.
                    TimeSpan biggest = TimeSpan.Parse("08:00");
                    foreach (var item in getList)
                    {
                        if (item.EndTime > biggest)
                        {
                            if (item.IsOpen)
                            {
                                biggest = item.EndTime;
                            }
                        }
                    }
                    TimeSpan endtime = TimeSpan.Parse("18:00");
                    if (biggest != TimeSpan.Parse("08:00"))
                    {
                        endtime = biggest + TimeSpan.FromHours(1);
                    }
                    // A slot is added only if it ends before 23:59. A latest end of 22:59 or later
                    // gives an end of 23:59 or more, so nothing is added.
                    if (endtime < TimeSpan.Parse("23:59"))
                    {
                        LocalCalendars.Add(new LocalCalendar { DayOfWeek = (int)day, DayOfWeekName = DateTimeFormatInfo.CurrentInfo.GetDayName(day).ToUpper(), StartTime = biggest, EndTime = endtime, IsOpen = true, IsEditable = false });
                    }
                }
                // Reached after either branch; when a slot was added to a placeholder day, this
                // drops the placeholder and leaves only open slots.
                if (LocalCalendars.Where(i => !i.IsOpen && i.DayOfWeek == (int)day).Count() == 1)
                {
                    LocalCalendars.Remove(LocalCalendars.Where(i => !i.IsOpen && i.DayOfWeek == (int)day).FirstOrDefault());
                }
            }
            catch (Exception ex)
            {
                // Failures are reported to App Center with the handler name and shown as a generic
                // retry message; finally clears the tap flag either way.
                var properties = new Dictionary<string, string>() { { "Event", "btnAddTimeline_Clicked" } };
                Crashes.TrackError(ex, properties);
                await DisplayAlert(LorraZo.Resources.AppResources.GeneralDisplayAlertTitleError,
                                LorraZo.Resources.AppResources.GeneralDisplayErrorTryAgain,
                                LorraZo.Resources.AppResources.GeneralDisplayAlertBtnOK);
            }
            finally
            {
                _userTapped = false;
            }

        }


        /// <summary>
        /// Removes the tapped slot, which is the button's own command parameter. When it is the
        /// day's only row, a closed placeholder is added first, so the day keeps a row and its
        /// group.
        /// </summary>
        private void btnDeleteTimeline_Clicked(object sender, EventArgs e)
        {
            var b = (Button)sender;

            DayOfWeek day = (DayOfWeek)((LocalCalendar)b.CommandParameter).DayOfWeek;
            if (_userTapped)
                return;
            _userTapped = true;
            if (LocalCalendars.Where(i => i.DayOfWeek == (int)day).Count() == 1)
            {
                LocalCalendars.Add(new LocalCalendar { DayOfWeek = (int)day, DayOfWeekName = DateTimeFormatInfo.CurrentInfo.GetDayName(day).ToUpper(), StartTime = TimeSpan.Parse("00:00"), EndTime = TimeSpan.Parse("23:59"), IsOpen = false, IsEditable = false });
            }
            LocalCalendars.Remove((LocalCalendar)b.CommandParameter);
            _userTapped = false;
        }
        /// <summary>
        /// Sunday (0) maps to Saturday (6), and any other day maps to the one before it.
        /// </summary>
        DayOfWeek Yesterday(DayOfWeek today)
        {
            return today == DayOfWeek.Sunday ? DayOfWeek.Saturday : today - 1;
        }

        /// <summary>
        /// Maps an uppercase current-culture day name back to its DayOfWeek by trying all seven
        /// days; a name that matches none gives Sunday. It matches the group keys only while the
        /// culture is the one used to build the rows.
        /// </summary>
        private DayOfWeek GetEnumDayFromString(string daystring)
        {
            for (int i = 0; i < 7; i++)
            {
                DayOfWeek day = (DayOfWeek)i;
                if (DateTimeFormatInfo.CurrentInfo.GetDayName(day).ToUpper() == daystring)
                {
                    return day;
                }
            }
            return DayOfWeek.Sunday;
        }


        /// <summary>
        /// In portal mode the page closes without saving. Otherwise the slots are checked with
        /// HasOverlappingOrInverted, then each stored row is deleted and one Calendar row is
        /// created per open slot under the stored BusinessId. Closed placeholders are never
        /// written, so Refresh recreates them.
        /// </summary>
        private async void BtnSave_Clicked(object sender, EventArgs e)
        {
            if (App.IsPortal)
            {
                await Navigation.PopModalAsync();
                return;
            }
            if (HasOverlappingOrInverted())
            {
                await DisplayAlert(LorraZo.Resources.AppResources.GeneralDisplayAlertTitleError,
                                LorraZo.Resources.AppResources.CalendarListPageOverlapDisplayAlert,
                                LorraZo.Resources.AppResources.GeneralDisplayAlertBtnOK);
            }
            else
            {
                // With no open slot to save the user is asked to confirm first; declining returns
                // before anything is written and leaves the page open.
                if (!LocalCalendars.Any(i => i.IsOpen))
                {
                    if (!await base.DisplayAlert(LorraZo.Resources.AppResources.GeneralDisplayAlertTitleInfo,
                                    LorraZo.Resources.AppResources.CalendarListPageNotHasCalendarDisplayAlert,
                                    LorraZo.Resources.AppResources.GeneralDisplayAlertBtnYes,
                                    LorraZo.Resources.AppResources.GeneralDisplayAlertBtnNo))
                    {
                        return;
                    }
                }
                // The tap guard is checked only after the confirmation prompt, so it covers the
                // table writes.
                if (_userTapped)
                    return;
                _userTapped = true;
                // The table is replaced, not merged: the existing rows are deleted before the open
                // slots are created again.
                var CalendarTable = await cloudService.GetTableAsync<Models.Calendar>();
                var calendarInLocalTable = await CalendarTable.ReadAllItemsAsync();
                foreach (var item in calendarInLocalTable)
                {
                    await CalendarTable.DeleteItemAsync(item);
                }
                App.HasCalendar = false;
                foreach (var item in LocalCalendars)
                {
                    if (!item.IsOpen)
                    {
                        continue;
                    }
                    // Set as soon as any open slot is written; it was reset above, so saving with
                    // every day closed leaves it false.
                    App.HasCalendar = true;
                    var localCalendar = new Models.Calendar
                    {
                        BusinessId = Xamarin.Essentials.Preferences.Get("BusinessId", ""),
                        StartTime = item.StartTime,
                        EndTime = item.EndTime,
                        DayOfWeek = item.DayOfWeek,


                    };
                    await CalendarTable.CreateItemAsync(localCalendar);

                }
                _userTapped = false;

                await Navigation.PushPopupAsync(loadingPage);
                try
                {                    
                    // Sync failures are swallowed, so the popup is still removed and the page
                    // still closes.
                    await cloudService.SyncOfflineCacheAsync("");
                }
                catch { }

                await Navigation.RemovePopupPageAsync(loadingPage);
                await Navigation.PopModalAsync();
            }

        }
        /// <summary>
        /// Checks each weekday's rows, placeholders included. It returns true at the first row
        /// whose start is not before its end, or as soon as the ranges collected so far for that
        /// day overlap. Times are placed on one fixed date using only hours and minutes, so seconds
        /// are ignored.
        /// </summary>
        bool HasOverlappingOrInverted()
        {
            for (int n = 0; n < 7; n++)
            {
                DayOfWeek day = (DayOfWeek)n;
                IEnumerable<LocalCalendar> list = LocalCalendars.Where(i => i.DayOfWeek == (int)day);
                TimePeriodCollection timePeriodList = new TimePeriodCollection();
                foreach (var item in list)
                {
                    if (item.StartTime >= item.EndTime)
                    {
                        return true;
                    }
                    timePeriodList.Add(new TimeRange(new DateTime(1967, 9, 14, item.StartTime.Hours, item.StartTime.Minutes,00), new DateTime(1967, 9, 14, item.EndTime.Hours, item.EndTime.Minutes,00)));
                    if (timePeriodList.HasOverlaps())
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Closes without saving; edits in LocalCalendars are not written.
        /// </summary>
        private async void BtnClose_Clicked(object sender, EventArgs e)
        {

            await Navigation.PopModalAsync();

        }


    }
}
