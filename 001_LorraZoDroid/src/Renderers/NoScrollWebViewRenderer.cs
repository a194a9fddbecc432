/*
 * For every Xamarin.Forms WebView, each touch asks the parent view not to intercept the gesture,
 * so an enclosing scroll container cannot take drags meant for the web content.
 */
using Android.Content;
using Android.Views;
using Android.Webkit;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(Xamarin.Forms.WebView), typeof(LorraZo.Droid.Renderers.NoScrollWebViewRenderer))]
namespace LorraZo.Droid.Renderers
{
    public class NoScrollWebViewRenderer : WebViewRenderer
    {
        public override bool DispatchTouchEvent(MotionEvent e)
        {
            Parent.RequestDisallowInterceptTouchEvent(true);

            return base.DispatchTouchEvent(e);
        }
    }
}
