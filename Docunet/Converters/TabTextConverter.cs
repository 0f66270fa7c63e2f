using System;
using System.Globalization;
using Xamarin.Forms;

namespace Docunet.Converters
{
    /// <summary>
    /// The title colour of a document tab: active text for the open tab (IsActive true), the
    /// inactive tab text otherwise.
    /// </summary>
    public class TabTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ConverterHelper.Colour(value is bool b && b ? "activeText" : "inactiveTabText");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
