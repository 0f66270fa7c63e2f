using System;
using System.Globalization;
using Docunet.Services;
using Xamarin.Forms;

namespace Docunet.Converters
{
    /// <summary>
    /// The tick image of a filter chip: selected when checked, not selected otherwise. The
    /// parameter (the chip) is not needed.
    /// </summary>
    public class ChipSelectedImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ImageSource.FromFile(StaticMethods.GetImagePath(value is bool b && b ? "ic_selected.png" : "ic_not_selected.png"));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
