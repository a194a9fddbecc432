// Stand-in for Xamarin.Essentials.VersionTracking: the versions launched so far are kept in <device root>/versions.json.
using System.Collections.Generic;

namespace Xamarin.Essentials
{
    public static class VersionTracking
    {
        const string File = "versions.json";

        /// <summary>
        /// The version is fixed here, while Xamarin.Essentials reads it from the app package.
        /// </summary>
        public static string CurrentVersion => "1.0";

        public static bool IsFirstLaunchEver { get; private set; }

        public static bool IsFirstLaunchForCurrentVersion { get; private set; }

        public static void Track()
        {
            DeviceStore.Change<List<string>>(File, versions =>
            {
                IsFirstLaunchEver = versions.Count == 0;
                IsFirstLaunchForCurrentVersion = !versions.Contains(CurrentVersion);
                if (IsFirstLaunchForCurrentVersion)
                    versions.Add(CurrentVersion);
            });
        }
    }
}
