using System;
using System.Globalization;
using Docunet.Services;
using Xamarin.Forms;

namespace Docunet.Converters
{
    /// <summary>
    /// The side menu's pin image: the selected pin while the menu is pinned, the plain pin
    /// otherwise.
    /// </summary>
    public class IsPinnedToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ImageSource.FromFile(StaticMethods.GetImagePath(value is bool b && b ? "ic_pushpin_selected.png" : "ic_pushpin.png"));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
