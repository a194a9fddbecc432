// Stand-in for the Syncfusion.SfProgressBar.XForms package (not served here): only the members LorraZo calls.
using Xamarin.Forms;

namespace Syncfusion.XForms.ProgressBar
{
    /// <summary>
    /// A ring filled from StartAngle to EndAngle in proportion to Progress between Minimum and Maximum.
    /// </summary>
    public class SfCircularProgressBar : View
    {
        public static readonly BindableProperty MaximumProperty =
            BindableProperty.Create(nameof(Maximum), typeof(double), typeof(SfCircularProgressBar), 100d);

        public static readonly BindableProperty ProgressProperty =
            BindableProperty.Create(nameof(Progress), typeof(double), typeof(SfCircularProgressBar), 0d);

        public static readonly BindableProperty TrackColorProperty =
            BindableProperty.Create(nameof(TrackColor), typeof(Color), typeof(SfCircularProgressBar), Color.Default);

        public double Minimum { get; set; }

        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public double Progress
        {
            get { return (double)GetValue(ProgressProperty); }
            set { SetValue(ProgressProperty, value); }
        }

        public Color TrackColor
        {
            get { return (Color)GetValue(TrackColorProperty); }
            set { SetValue(TrackColorProperty, value); }
        }

        public double StartAngle { get; set; }

        public double EndAngle { get; set; }
    }
}
