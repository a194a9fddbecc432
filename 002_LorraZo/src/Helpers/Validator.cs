/*
 * Static checks and formatting helpers for typed input and colours.
 */
using System;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace LorraZo.Helpers
{
    public static class Validator
    {
        static readonly Regex EmailRegex = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$", RegexOptions.IgnoreCase);

        public static bool IsValidEmail(string email)
        {
            return !string.IsNullOrWhiteSpace(email) && EmailRegex.IsMatch(email);
        }

        /// <summary>
        /// "#RRGGBB" in upper case, without alpha, as the colour list of ServiceDetailPage.
        /// </summary>
        public static string GetHexString(Color color)
        {
            // Channels are doubles from 0 to 1; for example, R 0.5 gives 127.5, which rounds to
            // even 128 and is written 80.
            var red = (int)Math.Round(color.R * 255);
            var green = (int)Math.Round(color.G * 255);
            var blue = (int)Math.Round(color.B * 255);
            return string.Format("#{0:X2}{1:X2}{2:X2}", red, green, blue);
        }
    }
}
