/*
 * Shows a web page with a loading indicator that is hidden, revealing the page, once navigation
 * finishes.
 */
using LorraZo.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LorraZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SupportPage : ContentPage
    {
        public SupportPage()
        {
            InitializeComponent();
        }
        void WebView_Navigated(object sender, WebNavigatedEventArgs e)
        {
            Loading.IsRunning = false;
            Loading.IsVisible = false;
            WebPage.IsVisible = true;
        }
        void WebView_Navigating(object sender, WebNavigatingEventArgs e)
        {
            // Only IsRunning is set, so after the first load the indicator stays hidden.
            Loading.IsRunning = true;
        }
    }
}
