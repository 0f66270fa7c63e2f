using System;
using System.Globalization;
using Xamarin.Forms;

namespace Docunet.Converters
{
    /// <summary>
    /// The outline of a tag chip: the highlight colour when the tag is selected, the separator
    /// colour when not.
    /// </summary>
    public class TOCTagStrokeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ConverterHelper.Colour(value is bool b && b ? "activeHighlight" : "separator");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
