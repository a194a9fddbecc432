// Stand-in for the Xam.Plugin.Media package (not served here): only the members LorraZo calls;
// the device stand-in hands over the image through MediaImplementation.NextFile.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;
using Xamarin.Essentials;

namespace Plugin.Media.Abstractions
{
    public enum PhotoSize
    {
        Small
    }

    public enum CameraDevice
    {
        Front
    }

    public class PickMediaOptions
    {
        public PhotoSize PhotoSize { get; set; }

        public int CompressionQuality { get; set; }
    }

    public class StoreCameraMediaOptions
    {
        public PhotoSize PhotoSize { get; set; }

        public int CompressionQuality { get; set; }

        public CameraDevice DefaultCamera { get; set; }

        public string Name { get; set; }
    }

    public class MediaFile
    {
        public MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public Stream GetStream() => File.OpenRead(Path);
    }
}

namespace Plugin.Media
{
    public class MediaImplementation
    {
        // Device hook: the image the camera or gallery returns; null when the user cancels.
        public static string NextFile { get; set; }

        public Task<bool> Initialize() => Task.FromResult(true);

        public bool IsPickPhotoSupported => true;

        /// <summary>
        /// Only Name is used here; PhotoSize, CompressionQuality and DefaultCamera are ignored, so
        /// the copy keeps the source image as it is, while the plugin resizes and compresses the
        /// photo.
        /// </summary>
        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options) =>
            Task.FromResult(CopyNextFile(string.IsNullOrEmpty(options.Name) ? Guid.NewGuid() + ".jpg" : options.Name));

        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options) =>
            Task.FromResult(CopyNextFile(Path.GetFileName(NextFile)));

        static MediaFile CopyNextFile(string name)
        {
            if (NextFile == null)
                return null;
            var path = Path.Combine(FileSystem.CacheDirectory, name);
            File.Copy(NextFile, path, true);
            return new MediaFile(path);
        }
    }

    public static class CrossMedia
    {
        public static MediaImplementation Current { get; } = new MediaImplementation();
    }
}
