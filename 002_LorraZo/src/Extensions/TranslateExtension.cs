/*
 * XAML markup extension that returns the AppResources string for the key in Text, in the
 * AppResources culture; an unknown key yields null.
 */
using System;
using LorraZo.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LorraZo.Extensions
{
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        public string Text { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return AppResources.ResourceManager.GetString(Text, AppResources.Culture);
        }
    }
}
