/*
 * Maps banner severity names to six-digit hex color strings; fields are static and reassignable.
 */
namespace LorraZo
{
    public static class ColorBannerType
    {
        public static string Danger = "#d9534f";
        public static string Warning = "#f0ad4e";
        public static string Info = "#5bc0de";
        public static string Success = "#5cb85c";
    }
}
