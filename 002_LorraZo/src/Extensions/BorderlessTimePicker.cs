using Xamarin.Forms;

namespace LorraZo.Extensions
{
    /// <summary>
    /// A TimePicker whose platform renderer draws no border.
    /// </summary>
    public class BorderlessTimePicker : TimePicker
    {
    }
}
