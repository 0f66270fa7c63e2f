using System;
using System.Globalization;
using Xamarin.Forms;

namespace Docunet.Converters
{
    /// <summary>
    /// The background of a document tab: the theme's active tab background for the open tab
    /// (IsActive true), the inactive one otherwise.
    /// </summary>
    public class TabBackgroundConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ConverterHelper.Colour(value is bool b && b ? "activeTabBackground" : "inactiveTabBackground");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
