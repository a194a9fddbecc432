/*
 * Draws every Label without the extra font padding above and below the text, and sizes its text in
 * dip units.
 */
using Android.Content;
using Android.Text;
using LorraZo.Droid.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(Label), typeof(PaddinglessLabelRenderer))]
namespace LorraZo.Droid.Renderers
{
    public class PaddinglessLabelRenderer : LabelRenderer
    {
        public PaddinglessLabelRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);
            Control?.SetIncludeFontPadding(false);
            if (e.NewElement == null)
            {
                return;
            }
            // Dip ignores the system font scale, so a FontSize of 14 gives 14 dip whatever the
            // user's text size setting is.
            Control.SetTextSize(Android.Util.ComplexUnitType.Dip, (float)e.NewElement.FontSize);
        }
    }
}
