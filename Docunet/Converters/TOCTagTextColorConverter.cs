using System;
using System.Globalization;
using Xamarin.Forms;

namespace Docunet.Converters
{
    /// <summary>
    /// The text colour of a tag chip: button text (on the highlight fill) when the tag is selected,
    /// the highlight colour when not.
    /// </summary>
    public class TOCTagTextColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ConverterHelper.Colour(value is bool b && b ? "activeButtonText" : "activeHighlight");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
