using Xamarin.Forms;

namespace LorraZo.Views
{
    /// <summary>
    /// A slide of the portal wizard; the same shape as Wizard.
    /// </summary>
    public class WizardPortal
    {
        public string Title { get; set; }
        public ImageSource ImagePath { get; set; }
        public string Description { get; set; }
    }
}
