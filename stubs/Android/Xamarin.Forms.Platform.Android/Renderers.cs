// Stand-in for Xamarin.Forms.Platform.Android's renderers (served only for a real Android): the renderer bases
// LorraZo's head derives from, over the stand-in native views, and the attribute that registers them.
using System;
using System.ComponentModel;
using Android.Content;
using Android.Views;
using Android.Util;
using AButton = Android.Widget.Button;
using AColor = Android.Graphics.Color;
using AView = Android.Views.View;
using AWebView = Android.Webkit.WebView;
using EditText = Android.Widget.EditText;
using TextView = Android.Widget.TextView;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public interface IVisualElementRenderer : IRegisterable
    {
        VisualElement Element { get; }

        AView View { get; }

        void SetElement(VisualElement element);
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }

        public TElement NewElement { get; }
    }

    public static class ColorExtensions
    {
        public static AColor ToAndroid(this Color self)
        {
            if (self.IsDefault)
                return AColor.Black;
            return new AColor((byte)(255 * self.R), (byte)(255 * self.G), (byte)(255 * self.B), (byte)(255 * self.A));
        }
    }

    public abstract class VisualElementRenderer<TElement> : ViewGroup, IVisualElementRenderer where TElement : VisualElement
    {
        protected VisualElementRenderer(Context context) : base(context)
        {
        }

        public TElement Element { get; private set; }

        VisualElement IVisualElementRenderer.Element => Element;

        AView IVisualElementRenderer.View => this;

        public void SetElement(VisualElement element)
        {
            TElement oldElement = Element;
            if (oldElement != null)
                oldElement.PropertyChanged -= OnElementPropertyChanged;
            Element = (TElement)element;
            if (Element != null)
                Element.PropertyChanged += OnElementPropertyChanged;
            OnElementChanged(new ElementChangedEventArgs<TElement>(oldElement, Element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }
    }

    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : AView
    {
        protected ViewRenderer(Context context) : base(context)
        {
        }

        public TNativeView Control { get; private set; }

        protected void SetNativeControl(TNativeView control)
        {
            control.LayoutParameters = new LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent);
            Control = control;
            AddView(control);
        }
    }

    public class EntryRenderer : ViewRenderer<Entry, EditText>
    {
        [Obsolete("This constructor is obsolete as of version 2.5. Please use EntryRenderer(Context) instead.")]
        public EntryRenderer() : base(Forms.Context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null)
                return;
            if (Control == null)
                SetNativeControl(new EditText(Context));
            // Only Text and Placeholder reach the native view, and typing in it never flows back
            // to Entry.Text, unlike Forms, which also maps colour, font and keyboard.
            Control.Text = e.NewElement.Text;
            Control.Hint = e.NewElement.Placeholder;
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == Entry.TextProperty.PropertyName)
                Control.Text = Element.Text;
            else if (e.PropertyName == Entry.PlaceholderProperty.PropertyName)
                Control.Hint = Element.Placeholder;
        }
    }

    public class ButtonRenderer : ViewRenderer<Button, AButton>
    {
        public ButtonRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null)
                return;
            if (Control == null)
                SetNativeControl(new AButton(Context));
            // Only text, enabled state and text colour are mapped; Forms also maps font, border
            // and image.
            Control.Text = e.NewElement.Text;
            Control.Enabled = e.NewElement.IsEnabled;
            Control.SetTextColor(e.NewElement.TextColor.ToAndroid());
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == Button.TextProperty.PropertyName)
                Control.Text = Element.Text;
            else if (e.PropertyName == VisualElement.IsEnabledProperty.PropertyName)
                Control.Enabled = Element.IsEnabled;
            else if (e.PropertyName == Button.TextColorProperty.PropertyName)
                Control.SetTextColor(Element.TextColor.ToAndroid());
        }
    }

    public class LabelRenderer : ViewRenderer<Label, TextView>
    {
        public LabelRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null)
                return;
            if (Control == null)
                SetNativeControl(new TextView(Context));
            Control.Text = e.NewElement.Text;
            Control.SetTextSize(ComplexUnitType.Sp, (float)e.NewElement.FontSize);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == Label.TextProperty.PropertyName)
                Control.Text = Element.Text;
            else if (e.PropertyName == Label.FontSizeProperty.PropertyName)
                Control.SetTextSize(ComplexUnitType.Sp, (float)Element.FontSize);
        }
    }

    /// <summary>
    /// Loads the element's address into the native web view and reports the navigation to the element.
    /// </summary>
    public class WebViewRenderer : ViewRenderer<WebView, AWebView>
    {
        [Obsolete("This constructor is obsolete as of version 2.5. Please use WebViewRenderer(Context) instead.")]
        public WebViewRenderer() : base(Forms.Context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null)
                return;
            if (Control == null)
                SetNativeControl(new AWebView(Context));
            Load();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == WebView.SourceProperty.PropertyName)
                Load();
        }

        void Load()
        {
            var url = (Element.Source as UrlWebViewSource)?.Url;
            // HTML sources load nothing here; Forms on a device loads them into the web view as
            // well.
            if (url == null)
                return;
            var controller = (IWebViewController)Element;
            var navigating = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, Element.Source, url);
            controller.SendNavigating(navigating);
            if (navigating.Cancel)
                return;
            Control.LoadUrl(url);
            var source = Element.Source;
            Device.BeginInvokeOnMainThread(() =>
                controller.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, source, url, WebNavigationResult.Success)));
        }
    }

    public class CellRenderer : IRegisterable
    {
        public AView GetCell(Cell item, AView convertView, ViewGroup parent, Context context)
        {
            return GetCellCore(item, convertView, parent, context);
        }

        protected virtual AView GetCellCore(Cell item, AView convertView, ViewGroup parent, Context context)
        {
            // An empty view for every cell, SwitchCellRenderer included; Forms on a device builds
            // a view showing the cell's text and controls.
            return new AView(context);
        }
    }

    public class SwitchCellRenderer : CellRenderer
    {
    }
}
