// Stand-in for Android.Graphics and Android.Graphics.Drawables: only the members LorraZo calls.
using System;
using System.Globalization;

namespace Android.Graphics
{
    /// <summary>
    /// An ARGB colour.
    /// </summary>
    public struct Color
    {
        readonly int argb;

        public Color(int argb)
        {
            this.argb = argb;
        }

        public Color(byte r, byte g, byte b, byte a)
        {
            argb = (a << 24) | (r << 16) | (g << 8) | b;
        }

        public static Color Black => new Color(unchecked((int)0xFF000000));

        public static Color Transparent => new Color(0);

        public static Color DarkCyan => new Color(unchecked((int)0xFF008B8B));

        public static Color DimGray => new Color(unchecked((int)0xFF696969));

        /// <summary>
        /// Accepts "#RRGGBB" and "#AARRGGBB".
        /// </summary>
        public static Color ParseColor(string colorString)
        {
            // Android's Color.parseColor also accepts some colour names such as "red", while this
            // stub throws for any name.
            if (colorString == null || colorString.Length < 1 || colorString[0] != '#'
                || (colorString.Length != 7 && colorString.Length != 9)
                || !uint.TryParse(colorString.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint value))
                throw new ArgumentException("Unknown color");
            if (colorString.Length == 7)
                value |= 0xFF000000;
            return new Color(unchecked((int)value));
        }

        public static implicit operator int(Color color) => color.argb;

        public override string ToString() => "#" + ((uint)argb).ToString("X8");
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable
    {
    }

    public class GradientDrawable : Drawable
    {
        public int Color { get; private set; }

        public void SetColor(int argb)
        {
            Color = argb;
        }
    }
}
