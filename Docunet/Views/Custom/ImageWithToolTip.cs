using Xamarin.Forms;

namespace Docunet.Views.Custom
{
    /// <summary>
    /// An image button with a hover tool tip; the text is also its accessibility name.
    /// </summary>
    public class ImageWithToolTip : Image
    {
        public static readonly BindableProperty ToolTipTextProperty = BindableProperty.Create(nameof(ToolTipText), typeof(string), typeof(ImageWithToolTip), null,
            propertyChanged: (b, o, n) => AutomationProperties.SetName(b, (string)n));

        public string ToolTipText
        {
            get => (string)GetValue(ToolTipTextProperty);
            set => SetValue(ToolTipTextProperty, value);
        }
    }
}
