/*
 * Returns a path in the app's cache directory for the given file name. If nothing exists at that
 * path yet, it first fills the path with a copy of the bundled asset nist.zip.
 */
using Android.App;
using LorraZo.Droid.Helpers;
using System.IO;
using Xamarin.Essentials;

namespace LorraZo.Droid.Helpers
{
    public class FileAccessHelper
    {
        public static string GetLocalFilePath(string filename)
        {
            string path = FileSystem.CacheDirectory;
            string localFilePath = System.IO.Path.Combine(path, filename);

            CopyDatabaseIfNotExists(localFilePath);

            return localFilePath;
        }

        static void CopyDatabaseIfNotExists(string dbPath)
        {
            // Whatever file name is passed, the copied content is always nist.zip. A file already
            // at the path is left untouched, so the copy happens only when the path is empty.
            if (!File.Exists(dbPath))
            {
                var assetName = "nist.zip";
                using (var binaryReader = new BinaryReader(Application.Context.Assets.Open(assetName)))
                {
                    using (var binaryWriter = new BinaryWriter(new FileStream(dbPath, FileMode.Create)))
                    {
                        var buffer = new byte[2048];
                        int length = 0;
                        while ((length = binaryReader.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            binaryWriter.Write(buffer, 0, length);
                        }
                    }
                }
            }
        }
    }
}
