// Stand-in for the FFImageLoading.Forms package (not served here): only the members LorraZo calls.
using System.Collections.Generic;
using FFImageLoading.Work;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    /// <summary>
    /// An Image that keeps the loading options LorraZo sets; the headless device decodes no pixels.
    /// </summary>
    public class CachedImage : Image
    {
        public bool DownsampleToViewSize { get; set; }

        public List<ITransformation> Transformations { get; } = new List<ITransformation>();
    }
}

namespace FFImageLoading.Work
{
    public interface ITransformation
    {
    }
}
