// Stand-in for the Xamarin.Essentials package's device storage (its netstandard build only throws):
// the device root folder and the JSON files that hold what the phone would keep.
using System;
using System.IO;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    static class DeviceStore
    {
        static readonly object sync = new object();

        // Read at each access, so the device stand-in and tests can point it elsewhere.
        public static string Root =>
            Environment.GetEnvironmentVariable("LORRAZO_DEVICE_DIR") is string dir && dir != ""
                ? dir
                : Path.Combine(Path.GetTempPath(), "lorrazo-device");

        public static string Folder(string name)
        {
            var path = Path.Combine(Root, name);
            Directory.CreateDirectory(path);
            return path;
        }

        public static T Read<T>(string file) where T : new()
        {
            lock (sync)
            {
                var path = Path.Combine(Root, file);
                if (!File.Exists(path))
                    return new T();
                var settings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };
                return JsonConvert.DeserializeObject<T>(File.ReadAllText(path), settings) ?? new T();
            }
        }

        public static void Write<T>(string file, T value)
        {
            lock (sync)
            {
                Directory.CreateDirectory(Root);
                File.WriteAllText(Path.Combine(Root, file), JsonConvert.SerializeObject(value, Formatting.Indented));
            }
        }

        public static void Change<T>(string file, Action<T> change) where T : new()
        {
            lock (sync)
            {
                var value = Read<T>(file);
                change(value);
                Write(file, value);
            }
        }
    }
}
