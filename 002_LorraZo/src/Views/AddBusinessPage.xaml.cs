/*
 * Xamarin.Forms page whose content comes entirely from its XAML, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LorraZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddBusinessPage : ContentPage
    {
        public AddBusinessPage()
        {
            // Builds the XAML-defined controls for this page.
            InitializeComponent();
        }
    }
}
