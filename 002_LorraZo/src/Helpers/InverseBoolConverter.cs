/*
 * Binding converter that treats only a bool true as true, in both directions.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LorraZo.Helpers
{
    /// <summary>
    /// Negates a bool; usable inline in XAML as {Helpers:InverseBoolConverter}.
    /// </summary>
    public class InverseBoolConverter : IValueConverter, IMarkupExtension
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null or any value that is not a bool gives true.
            return !(value is bool b && b);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Back conversion negates the same way, so a two-way binding round-trips.
            return !(value is bool b && b);
        }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            // Returns itself, so the inline markup form needs no resource entry.
            return this;
        }
    }
}
