using Xamarin.Forms;

namespace LorraZo.Extensions
{
    /// <summary>
    /// Adds a clear button to an Entry on platforms that export the effect.
    /// </summary>
    public class ClearEntryEffect : RoutingEffect
    {
        public ClearEntryEffect() : base("LorraZo.ClearEntryEffect")
        {
        }
    }
}
