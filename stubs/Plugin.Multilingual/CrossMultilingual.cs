// Stand-in for the Plugin.Multilingual package (not served here): only the members LorraZo calls.
using System.Globalization;

namespace Plugin.Multilingual
{
    public class Multilingual
    {
        public CultureInfo DeviceCultureInfo => CultureInfo.CurrentUICulture;
    }

    public static class CrossMultilingual
    {
        public static Multilingual Current { get; } = new Multilingual();
    }
}
