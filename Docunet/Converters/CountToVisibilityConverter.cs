using System;
using System.Globalization;
using Xamarin.Forms;

namespace Docunet.Converters
{
    /// <summary>
    /// True (visible) when the bound count or list is above zero.
    /// </summary>
    public class CountToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ConverterHelper.Count(value) > 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
