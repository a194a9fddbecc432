/*
 * Code-behind for a Xamarin.Forms page whose XAML markup is compiled at build time rather than
 * parsed at run time.
 */
using LorraZo.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace LorraZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppointmentDetailPage : ContentPage
    {
        public AppointmentDetailPage()
        {
            // Builds the page's visual tree from its XAML, which must happen before any element
            // defined there is used.
            InitializeComponent();
        }

        void itemService_Tapped(object sender, System.EventArgs e)
        {
        }
    }
}
