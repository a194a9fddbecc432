/*
 * Reports whether the device is in night mode as a Theme value, for the IEnvironment dependency.
 * The async variant returns an already completed task built from the synchronous check.
 */
using System;
using System.Threading.Tasks;
using Plugin.CurrentActivity;
using LorraZo.Services;
using Android.Content.Res;

[assembly: Xamarin.Forms.Dependency(typeof(LorraZo.Droid.Services.Environment_Android))]
namespace LorraZo.Droid.Services
{
    public class Environment_Android : IEnvironment
    {
        public Task<Theme> GetOperatingSystemThemeAsync()
        {
            return Task.FromResult(GetOperatingSystemTheme());
        }

        public Theme GetOperatingSystemTheme()
        {
            // Masking keeps only the night bits. A UiMode of 0x21 masks to 0x20, NightYes, which
            // gives Theme.Dark. An undefined night mode falls to the default case and throws.
            UiMode currentNightMode = CrossCurrentActivity.Current.AppContext.Resources.Configuration.UiMode & UiMode.NightMask;

            switch (currentNightMode)
            {
                case UiMode.NightYes:
                    return Theme.Dark;
                case UiMode.NightNo:
                    return Theme.Light;
                default:
                    throw new NotSupportedException($"UiMode {currentNightMode} not supported");
            }
        }
    }
}
