/*
 * Replaces the Android renderer for every Xamarin.Forms Button. A disabled button shows dim gray
 * text and an enabled one shows its element's TextColor. The colours are applied when an element
 * attaches and again whenever IsEnabled changes.
 */
using System;
using Android.Content;
using Android.Graphics;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using ComponentModel = System.ComponentModel;

[assembly: ExportRenderer(typeof(Button), typeof(LorraZo.Droid.Renderers.DisabledColorButtonRenderer))]
namespace LorraZo.Droid.Renderers
{
    public class DisabledColorButtonRenderer : ButtonRenderer
    {
        public DisabledColorButtonRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<Button> args)
        {
            base.OnElementChanged(args);
            // Do any view or component initializations in here - instead of the constructor

            if (Control != null)
            {
                SetColors();
            }
        }

        protected override void OnElementPropertyChanged(object sender, ComponentModel.PropertyChangedEventArgs args)
        {
            // Any exception thrown here, including one from the base handler, is swallowed, so a
            // failing property update leaves the button's earlier look in place.
            try
            {
                base.OnElementPropertyChanged(sender, args);

                if (Control != null && args.PropertyName == "IsEnabled")
                {
                    SetColors();
                }
            }
            catch (Exception) { }
        }

        void SetColors()
        {
            Control.SetTextColor(Element.IsEnabled ? Element.TextColor.ToAndroid() : Android.Graphics.Color.DimGray);
        }
    }
}
