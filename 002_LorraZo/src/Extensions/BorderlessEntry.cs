using Xamarin.Forms;

namespace LorraZo.Extensions
{
    /// <summary>
    /// A Entry whose platform renderer draws no border.
    /// </summary>
    public class BorderlessEntry : Entry
    {
    }
}
