// Stand-in for the Stormlion.ImageCropper package (not served here): only the members LorraZo calls.
// The crop screen is accepted at once unless the device stand-in sets ImageCropper.Cancel.
using System;
using System.IO;
using Xamarin.Forms;

namespace Stormlion.ImageCropper
{
    public class ImageCropper
    {
        public enum CropShapeType
        {
            Rectangle,
            Oval
        }

        // Device hook: the user leaves the crop screen without cropping.
        public static bool Cancel { get; set; }

        public CropShapeType CropShape { get; set; }

        public Action<string> Success { get; set; }

        public void Show(Page page, string imageFile)
        {
            if (Cancel || !File.Exists(imageFile))
                return;
            Device.BeginInvokeOnMainThread(() => Success?.Invoke(imageFile));
        }
    }
}
