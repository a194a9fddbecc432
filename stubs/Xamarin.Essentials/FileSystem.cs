// Stand-in for Xamarin.Essentials.FileSystem: the app's folders under the device root.
namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        public static string AppDataDirectory => DeviceStore.Folder("files");

        public static string CacheDirectory => DeviceStore.Folder("cache");
    }
}
