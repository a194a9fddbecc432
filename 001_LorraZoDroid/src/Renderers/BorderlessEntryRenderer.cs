/*
 * Renders BorderlessEntry as an Android text field with no underline, margins, padding,
 * suggestions or visible hint text.
 */
using LorraZo.Droid.Renderers;
using View = Android.Views.View;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using LorraZo.Extensions;
using Android.Graphics.Drawables;
using Android.Graphics;
using Android.Text;
using Android.Content.Res;
using Android.Views;

[assembly: ExportRenderer(typeof(BorderlessEntry), typeof(BorderlessEntryRenderer))]

namespace LorraZo.Droid.Renderers
{
    public class BorderlessEntryRenderer : EntryRenderer
    {
        public static void Init() {}

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);

            // Only on first attachment, this drops the native background and zeroes margins and
            // padding on both the renderer view and the native control. It uses a copy of the
            // control's layout parameters, so the control keeps its width and height.
            if (e.OldElement == null)
            {
                Control.Background = null;

                ViewGroup.MarginLayoutParams controlLayoutParams = new ViewGroup.MarginLayoutParams(Control.LayoutParameters);
                controlLayoutParams.SetMargins(0, 0, 0, 0);

                this.LayoutParameters = controlLayoutParams;

                Control.LayoutParameters = controlLayoutParams;
                Control.SetPadding(0, 0, 0, 0);
                this.SetPadding(0, 0, 0, 0);
            }

            if (Control != null)
            {
                // A transparent drawable replaces the background on every element change, not only
                // the first.
                GradientDrawable gd = new GradientDrawable();
                gd.SetColor(global::Android.Graphics.Color.Transparent); //set your transparent color here

                Control.SetBackgroundDrawable(gd);
                Control.SetRawInputType(InputTypes.TextFlagNoSuggestions);
                // Hint text is drawn fully transparent, so placeholders stay invisible.
                Control.SetHintTextColor(Android.Content.Res.ColorStateList.ValueOf(Android.Graphics.Color.Transparent));
            }
        }
    }
}
