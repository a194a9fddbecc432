// Stand-in for the Syncfusion.Core.XForms package (not served here): only the members LorraZo calls.
using Xamarin.Forms;

namespace Syncfusion.XForms.AvatarView
{
    public enum ContentType
    {
        Custom,
        CustomImage
    }

    /// <summary>
    /// A round picture of a person.
    /// </summary>
    public class SfAvatarView : View
    {
        public static readonly BindableProperty ImageSourceProperty =
            BindableProperty.Create(nameof(ImageSource), typeof(ImageSource), typeof(SfAvatarView));

        public ImageSource ImageSource
        {
            get { return (ImageSource)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }

        public ContentType ContentType { get; set; }

        public double CornerRadius { get; set; }

        public double BorderWidth { get; set; }
    }
}
