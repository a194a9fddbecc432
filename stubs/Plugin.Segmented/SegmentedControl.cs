// Stand-in for the Plugin.Segmented package (not served here): only the members LorraZo calls.
using System;
using System.Collections.Generic;
using Plugin.Segmented.Event;
using Xamarin.Forms;

namespace Plugin.Segmented.Control
{
    /// <summary>
    /// A row of segments of which one is selected (the first, until another is tapped).
    /// </summary>
    public class SegmentedControl : View
    {
        public static readonly BindableProperty TintColorProperty =
            BindableProperty.Create(nameof(TintColor), typeof(Color), typeof(SegmentedControl), Color.Default);

        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(SegmentedControl), Color.Default);

        public static readonly BindableProperty SelectedTextColorProperty =
            BindableProperty.Create(nameof(SelectedTextColor), typeof(Color), typeof(SegmentedControl), Color.Default);

        /// <summary>
        /// The selected index is a private field here that starts at 0 and cannot be set from code,
        /// while the plugin exposes it as the bindable SelectedSegment.
        /// </summary>
        int selectedSegment;

        public Color TintColor
        {
            get { return (Color)GetValue(TintColorProperty); }
            set { SetValue(TintColorProperty, value); }
        }

        public Color TextColor
        {
            get { return (Color)GetValue(TextColorProperty); }
            set { SetValue(TextColorProperty, value); }
        }

        public Color SelectedTextColor
        {
            get { return (Color)GetValue(SelectedTextColorProperty); }
            set { SetValue(SelectedTextColorProperty, value); }
        }

        public double FontSize { get; set; }

        public IList<SegmentedControlOption> Children { get; } = new List<SegmentedControlOption>();

        public event EventHandler<SegmentSelectEventArgs> OnSegmentSelected;

        /// <summary>
        /// Device hook: the user taps the segment at <paramref name="index"/>.
        /// </summary>
        public void Select(int index)
        {
            if (index < 0 || index >= Children.Count)
                throw new ArgumentOutOfRangeException(nameof(index));
            if (index == selectedSegment)
                return;

            selectedSegment = index;
            OnSegmentSelected?.Invoke(this, new SegmentSelectEventArgs { NewValue = index });
        }
    }

    public class SegmentedControlOption
    {
        public string Text { get; set; }
    }
}

namespace Plugin.Segmented.Event
{
    public class SegmentSelectEventArgs : EventArgs
    {
        public int NewValue { get; set; }
    }
}
