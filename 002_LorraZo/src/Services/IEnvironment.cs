using System.Threading.Tasks;

namespace LorraZo.Services
{
    public enum Theme
    {
        Light,
        Dark
    }

    /// <summary>
    /// The device's light or dark mode.
    /// </summary>
    public interface IEnvironment
    {
        Theme GetOperatingSystemTheme();
        Task<Theme> GetOperatingSystemThemeAsync();
    }
}
