// Stand-in for the Syncfusion.SfSchedule.XForms package (not served here): only the members LorraZo calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.SfSchedule.XForms
{
    public enum ScheduleView
    {
        DayView,
        WeekView,
        MonthView
    }

    public class ScheduleAppointment
    {
        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        public string Subject { get; set; }

        public string Location { get; set; }

        public string Notes { get; set; }

        public Color Color { get; set; }

        public bool IsAllDay { get; set; }
    }

    public class CellTappedEventArgs : EventArgs
    {
        internal CellTappedEventArgs(DateTime datetime, object appointment)
        {
            Datetime = datetime;
            Appointment = appointment;
        }

        public DateTime Datetime { get; }

        /// <summary>
        /// The appointment in the tapped cell; null on an empty cell and in month view.
        /// </summary>
        public object Appointment { get; }
    }

    public class MonthInlineAppointmentTappedEventArgs : EventArgs
    {
        internal MonthInlineAppointmentTappedEventArgs(object appointment)
        {
            Appointment = appointment;
        }

        public object Appointment { get; }
    }

    public class VisibleDatesChangedEventArgs : EventArgs
    {
        internal VisibleDatesChangedEventArgs(List<DateTime> dates)
        {
            visibleDates = dates;
        }

        public List<DateTime> visibleDates { get; }
    }

    public class MonthInlineLoadedEventArgs : EventArgs
    {
        internal MonthInlineLoadedEventArgs(IEnumerable dayAppointments, DateTime date)
        {
            appointments = dayAppointments;
            selectedDate = date;
        }

        /// <summary>
        /// The appointments of the selected day; null when the schedule has no DataSource.
        /// </summary>
        public IEnumerable appointments { get; }

        public DateTime selectedDate { get; }

        public MonthInlineViewStyle monthInlineViewStyle { get; set; }
    }

    /// <summary>
    /// A calendar of appointments. It shows one day, the week of FirstDayOfWeek (1 = Sunday) or the
    /// whole month around its current date (today at first, then the last date tapped). In month
    /// view a tapped day opens the inline area below the month: InlineView if set, else the list of
    /// that day's appointments.
    /// </summary>
    public class SfSchedule : View
    {
        ScheduleView scheduleView;
        int firstDayOfWeek = 1;
        DateTime currentDate = DateTime.Today;
        List<DateTime> visibleDates = new List<DateTime>();
        DateTime? inlineDate;
        IEnumerable dataSource;

        public SfSchedule()
        {
            UpdateVisibleDates();
        }

        public ScheduleView ScheduleView
        {
            get { return scheduleView; }
            set
            {
                if (scheduleView == value)
                    return;
                scheduleView = value;
                inlineDate = null;
                UpdateVisibleDates();
            }
        }

        public int FirstDayOfWeek
        {
            get { return firstDayOfWeek; }
            set { firstDayOfWeek = value; UpdateVisibleDates(); }
        }

        /// <summary>
        /// The appointments (ScheduleAppointment objects) to show.
        /// </summary>
        public IEnumerable DataSource
        {
            get { return dataSource; }
            set
            {
                dataSource = value;
                if (inlineDate != null)
                    RaiseMonthInlineLoaded();
            }
        }

        public DateTime MinDisplayDate { get; set; }

        public bool ShowAppointmentsInline { get; set; }

        public View InlineView { get; set; }

        public string Locale { get; set; }

        public double TimeIntervalHeight { get; set; }

        public double ViewHeaderHeight { get; set; }

        public ViewHeaderStyle ViewHeaderStyle { get; set; }

        public HeaderStyle HeaderStyle { get; set; }

        public AppointmentStyle AppointmentStyle { get; set; }

        public DayViewSettings DayViewSettings { get; set; }

        public WeekViewSettings WeekViewSettings { get; set; }

        public MonthViewSettings MonthViewSettings { get; set; }

        public MonthViewCellStyle MonthCellStyle { get; set; }

        public SelectionStyle SelectionStyle { get; set; }

        public event EventHandler<CellTappedEventArgs> CellTapped;

        public event EventHandler<MonthInlineAppointmentTappedEventArgs> MonthInlineAppointmentTapped;

        public event EventHandler<VisibleDatesChangedEventArgs> VisibleDatesChangedEvent;

        public event EventHandler<MonthInlineLoadedEventArgs> OnMonthInlineLoadedEvent;

        /// <summary>
        /// Device hook: the dates shown.
        /// </summary>
        public IReadOnlyList<DateTime> VisibleDates => visibleDates;

        /// <summary>
        /// Device hook: the appointments on the dates shown, by start time.
        /// </summary>
        public IReadOnlyList<ScheduleAppointment> VisibleAppointments =>
            AppointmentsBetween(visibleDates[0], visibleDates[visibleDates.Count - 1].AddDays(1));

        /// <summary>
        /// Device hook: the user moves to the date of <paramref name="datetime"/> (as swiping would)
        /// and taps its cell; in day and week view the time picks the slot, and 00:00 is the all-day row.
        /// </summary>
        public void TapCell(DateTime datetime)
        {
            if (datetime.Date < MinDisplayDate.Date)
                throw new InvalidOperationException("The date is before MinDisplayDate.");

            currentDate = datetime.Date;
            UpdateVisibleDates();

            if (ScheduleView == ScheduleView.MonthView)
            {
                CellTapped?.Invoke(this, new CellTappedEventArgs(datetime, null));
                if (ShowAppointmentsInline)
                {
                    inlineDate = datetime.Date;
                    RaiseMonthInlineLoaded();
                }
                return;
            }

            var appointment = Appointments().FirstOrDefault(a => a.IsAllDay
                ? datetime == datetime.Date && Covers(a, datetime, datetime.AddDays(1))
                : Covers(a, datetime, datetime.AddTicks(1)));
            CellTapped?.Invoke(this, new CellTappedEventArgs(datetime, appointment));
        }

        /// <summary>
        /// Device hook: the user taps an appointment in the month inline list.
        /// </summary>
        public void TapInlineAppointment(ScheduleAppointment appointment)
        {
            if (inlineDate == null || InlineView != null
                || !AppointmentsBetween(inlineDate.Value, inlineDate.Value.AddDays(1)).Contains(appointment))
                throw new InvalidOperationException("The appointment is not shown inline.");

            MonthInlineAppointmentTapped?.Invoke(this, new MonthInlineAppointmentTappedEventArgs(appointment));
        }

        void RaiseMonthInlineLoaded()
        {
            var day = inlineDate.Value;
            var appointments = dataSource == null ? null : AppointmentsBetween(day, day.AddDays(1));
            OnMonthInlineLoadedEvent?.Invoke(this, new MonthInlineLoadedEventArgs(appointments, day));
        }

        void UpdateVisibleDates()
        {
            DateTime first;
            int count;
            if (scheduleView == ScheduleView.WeekView)
            {
                first = currentDate.AddDays(-(((int)currentDate.DayOfWeek - (firstDayOfWeek - 1) + 7) % 7));
                count = 7;
            }
            else if (scheduleView == ScheduleView.MonthView)
            {
                first = new DateTime(currentDate.Year, currentDate.Month, 1);
                count = DateTime.DaysInMonth(currentDate.Year, currentDate.Month);
            }
            else
            {
                first = currentDate;
                count = 1;
            }

            var dates = Enumerable.Range(0, count).Select(i => first.AddDays(i)).ToList();
            if (dates.SequenceEqual(visibleDates))
                return;
            visibleDates = dates;
            VisibleDatesChangedEvent?.Invoke(this, new VisibleDatesChangedEventArgs(new List<DateTime>(dates)));
        }

        IEnumerable<ScheduleAppointment> Appointments()
        {
            return (dataSource?.OfType<ScheduleAppointment>() ?? Enumerable.Empty<ScheduleAppointment>()).OrderBy(a => a.StartTime);
        }

        List<ScheduleAppointment> AppointmentsBetween(DateTime from, DateTime to)
        {
            return Appointments().Where(a => Covers(a, from, to)).ToList();
        }

        // An all-day appointment takes its whole days; one that starts and ends at the same time
        // takes that instant.
        static bool Covers(ScheduleAppointment appointment, DateTime from, DateTime to)
        {
            var start = appointment.IsAllDay ? appointment.StartTime.Date : appointment.StartTime;
            var end = appointment.IsAllDay ? appointment.EndTime.Date.AddDays(1) : appointment.EndTime;
            return start < to && (end > from || start == from);
        }
    }
}
