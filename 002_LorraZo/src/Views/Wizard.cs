/*
 * Plain mutable data holder pairing a title, an image source and description text.
 */
using Xamarin.Forms;

namespace LorraZo.Views
{
    public class Wizard
    {
        public string Title { get; set; }
        public ImageSource ImagePath { get; set; }
        public string Description { get; set; }
    }
}
