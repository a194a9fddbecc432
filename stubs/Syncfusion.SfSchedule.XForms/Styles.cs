// Stand-in for the Syncfusion.SfSchedule.XForms package (not served here): only the members LorraZo calls.
// The looks of the schedule: kept as set, the headless device draws nothing.
using Xamarin.Forms;

namespace Syncfusion.SfSchedule.XForms
{
    public class ViewHeaderStyle : BindableObject
    {
        public static readonly BindableProperty BackgroundColorProperty =
            BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(ViewHeaderStyle), Color.Default);

        public static readonly BindableProperty DayTextColorProperty =
            BindableProperty.Create(nameof(DayTextColor), typeof(Color), typeof(ViewHeaderStyle), Color.Default);

        public static readonly BindableProperty DateTextColorProperty =
            BindableProperty.Create(nameof(DateTextColor), typeof(Color), typeof(ViewHeaderStyle), Color.Default);

        public static readonly BindableProperty CurrentDayTextColorProperty =
            BindableProperty.Create(nameof(CurrentDayTextColor), typeof(Color), typeof(ViewHeaderStyle), Color.Default);

        public static readonly BindableProperty CurrentDateTextColorProperty =
            BindableProperty.Create(nameof(CurrentDateTextColor), typeof(Color), typeof(ViewHeaderStyle), Color.Default);

        public Color BackgroundColor
        {
            get { return (Color)GetValue(BackgroundColorProperty); }
            set { SetValue(BackgroundColorProperty, value); }
        }

        public Color DayTextColor
        {
            get { return (Color)GetValue(DayTextColorProperty); }
            set { SetValue(DayTextColorProperty, value); }
        }

        public Color DateTextColor
        {
            get { return (Color)GetValue(DateTextColorProperty); }
            set { SetValue(DateTextColorProperty, value); }
        }

        public Color CurrentDayTextColor
        {
            get { return (Color)GetValue(CurrentDayTextColorProperty); }
            set { SetValue(CurrentDayTextColorProperty, value); }
        }

        public Color CurrentDateTextColor
        {
            get { return (Color)GetValue(CurrentDateTextColorProperty); }
            set { SetValue(CurrentDateTextColorProperty, value); }
        }
    }

    public class HeaderStyle : BindableObject
    {
        public static readonly BindableProperty BackgroundColorProperty =
            BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(HeaderStyle), Color.Default);

        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(HeaderStyle), Color.Default);

        public Color BackgroundColor
        {
            get { return (Color)GetValue(BackgroundColorProperty); }
            set { SetValue(BackgroundColorProperty, value); }
        }

        public Color TextColor
        {
            get { return (Color)GetValue(TextColorProperty); }
            set { SetValue(TextColorProperty, value); }
        }
    }

    public class AppointmentStyle
    {
        public double BorderWidth { get; set; }

        public double FontSize { get; set; }
    }

    public class DayLabelSettings
    {
        public string TimeFormat { get; set; }

        public double TimeLabelSize { get; set; }
    }

    public class DayViewSettings
    {
        public DayLabelSettings DayLabelSettings { get; set; }

        public Color TimeSlotColor { get; set; }

        public Color TimeSlotBorderColor { get; set; }

        public Color NonWorkingHoursTimeSlotColor { get; set; }

        public Color VerticalLineColor { get; set; }
    }

    public class WeekLabelSettings
    {
        public string TimeFormat { get; set; }

        public double TimeLabelSize { get; set; }
    }

    public class WeekViewSettings
    {
        public WeekLabelSettings WeekLabelSettings { get; set; }

        public Color TimeSlotColor { get; set; }

        public Color TimeSlotBorderColor { get; set; }

        public Color AllDayAppointmentLayoutColor { get; set; }

        public Color NonWorkingHoursTimeSlotColor { get; set; }

        public Color VerticalLineColor { get; set; }
    }

    public class MonthViewSettings
    {
        public Color TodayBackground { get; set; }

        public Color SelectionTextColor { get; set; }
    }

    public class MonthViewCellStyle
    {
        public Color BackgroundColor { get; set; }

        public Color TextColor { get; set; }

        public Color NextMonthBackgroundColor { get; set; }

        public Color NextMonthTextColor { get; set; }

        public Color PreviousMonthBackgroundColor { get; set; }

        public Color PreviousMonthTextColor { get; set; }

        public Color TodayTextColor { get; set; }

        public Color TodayBackgroundColor { get; set; }
    }

    public class MonthInlineViewStyle
    {
        public Color BackgroundColor { get; set; }

        public string TimeTextFormat { get; set; }
    }

    public class SelectionStyle
    {
        public Color BackgroundColor { get; set; }
    }
}
