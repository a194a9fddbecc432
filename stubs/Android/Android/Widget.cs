// Stand-in for Android.Widget and Android.Webkit (the native views under the app's renderers): only the members LorraZo calls.
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Text;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public class TextView : View
    {
        public TextView(Context context) : base(context)
        {
        }

        public string Text { get; set; }

        public string Hint { get; set; }

        public bool Enabled { get; set; } = true;

        public int CurrentTextColor { get; private set; } = Color.Black;

        public ColorStateList HintTextColors { get; private set; }

        public bool IncludeFontPadding { get; private set; } = true;

        public float TextSize { get; private set; }

        /// <summary>
        /// Readout: the unit TextSize was last set in.
        /// </summary>
        public ComplexUnitType TextSizeUnit { get; private set; }

        public InputTypes InputType { get; private set; }

        public void SetTextColor(Color color)
        {
            CurrentTextColor = color;
        }

        public void SetHintTextColor(ColorStateList colors)
        {
            HintTextColors = colors;
        }

        public void SetIncludeFontPadding(bool includePad)
        {
            IncludeFontPadding = includePad;
        }

        public void SetTextSize(ComplexUnitType unit, float size)
        {
            TextSizeUnit = unit;
            // Keeps the size in the unit given, so TextSize reads it back unconverted; Android's
            // TextView converts it and its TextSize reports pixels.
            TextSize = size;
        }

        public void SetRawInputType(InputTypes type)
        {
            InputType = type;
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
        }
    }
}

namespace Android.Webkit
{
    public class WebView : View
    {
        public WebView(Context context) : base(context)
        {
        }

        public string Url { get; private set; }

        /// <summary>
        /// The headless phone has no web engine: loading records the address.
        /// </summary>
        public void LoadUrl(string url)
        {
            Url = url;
        }
    }
}

namespace Android.Text
{
    [System.Flags]
    public enum InputTypes
    {
        ClassText = 0x1,
        TextFlagNoSuggestions = 0x80000
    }
}

namespace Android.Util
{
    public enum ComplexUnitType
    {
        Px = 0,
        Dip = 1,
        Sp = 2
    }
}
