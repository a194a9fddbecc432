// Stand-in for Xamarin.Essentials.SecureStorage (not usable off the device): kept in <device root>/secure.json.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class SecureStorage
    {
        /// <summary>
        /// Values sit unencrypted in this file, while Xamarin.Essentials encrypts them through the
        /// platform key store.
        /// </summary>
        const string File = "secure.json";

        public static Task<string> GetAsync(string key) =>
            Task.FromResult(DeviceStore.Read<Dictionary<string, string>>(File).TryGetValue(key, out var value) ? value : null);

        public static Task SetAsync(string key, string value)
        {
            DeviceStore.Change<Dictionary<string, string>>(File, items => items[key] = value);
            return Task.CompletedTask;
        }

        public static bool Remove(string key)
        {
            var removed = false;
            DeviceStore.Change<Dictionary<string, string>>(File, items => removed = items.Remove(key));
            return removed;
        }

        public static void RemoveAll() => DeviceStore.Write(File, new Dictionary<string, string>());
    }
}
