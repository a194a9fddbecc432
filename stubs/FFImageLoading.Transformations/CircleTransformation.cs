// Stand-in for the FFImageLoading.Transformations package (not served here): only the members LorraZo calls.
using FFImageLoading.Work;

namespace FFImageLoading.Transformations
{
    /// <summary>
    /// Crops the image to a circle; the headless device has no pixels to crop.
    /// </summary>
    public class CircleTransformation : ITransformation
    {
    }
}
