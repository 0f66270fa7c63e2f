using System;
using System.Globalization;
using Xamarin.Forms;

namespace Docunet.Converters
{
    /// <summary>
    /// The fill of a tag chip: the highlight colour when the tag is selected, transparent when not.
    /// The parameter (the list's grid) is not needed.
    /// </summary>
    public class TOCTagBackgroundConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool b && b ? ConverterHelper.Colour("activeHighlight") : Color.Transparent;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
