// Stand-in for Xamarin.Essentials.Preferences (not usable off the device): only the overloads LorraZo calls,
// kept in <device root>/prefs.json.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        const string File = "prefs.json";

        public static string Get(string key, string defaultValue) =>
            Read(key) ?? defaultValue;

        public static bool Get(string key, bool defaultValue) =>
            Read(key) is string value ? bool.Parse(value) : defaultValue;

        public static int Get(string key, int defaultValue) =>
            Read(key) is string value ? int.Parse(value, CultureInfo.InvariantCulture) : defaultValue;

        // Kept as the binary form, so the kind (local or UTC) survives.
        public static DateTime Get(string key, DateTime defaultValue) =>
            Read(key) is string value ? DateTime.FromBinary(long.Parse(value, CultureInfo.InvariantCulture)) : defaultValue;

        // A null string removes the key, as on the device.
        public static void Set(string key, string value) => Write(key, value);

        public static void Set(string key, bool value) => Write(key, value.ToString());

        public static void Set(string key, int value) => Write(key, value.ToString(CultureInfo.InvariantCulture));

        public static void Set(string key, DateTime value) => Write(key, value.ToBinary().ToString(CultureInfo.InvariantCulture));

        public static void Clear() => DeviceStore.Write(File, new Dictionary<string, string>());

        static string Read(string key) =>
            DeviceStore.Read<Dictionary<string, string>>(File).TryGetValue(key, out var value) ? value : null;

        static void Write(string key, string value) =>
            DeviceStore.Change<Dictionary<string, string>>(File, prefs =>
            {
                if (value == null)
                    prefs.Remove(key);
                else
                    prefs[key] = value;
            });
    }
}
