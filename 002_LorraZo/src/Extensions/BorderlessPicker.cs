using Xamarin.Forms;

namespace LorraZo.Extensions
{
    /// <summary>
    /// A Picker whose platform renderer draws no border.
    /// </summary>
    public class BorderlessPicker : Picker
    {
    }
}
