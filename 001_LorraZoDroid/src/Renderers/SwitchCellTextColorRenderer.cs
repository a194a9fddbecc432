/*
 * Registers a renderer for SwitchCell whose constructor only calls the base, so rendering matches
 * the stock SwitchCellRenderer.
 */
using Android.Content;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(SwitchCell), typeof(LorraZo.Droid.Renderers.SwitchCellTextColorRenderer))]
namespace LorraZo.Droid.Renderers
{
    public class SwitchCellTextColorRenderer : SwitchCellRenderer
    {
        public SwitchCellTextColorRenderer() : base()
        {
        }
    }
}
