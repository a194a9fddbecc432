using Xamarin.Forms;

namespace LorraZo.Extensions
{
    /// <summary>
    /// A DatePicker whose platform renderer draws no border.
    /// </summary>
    public class BorderlessDatePicker : DatePicker
    {
    }
}
