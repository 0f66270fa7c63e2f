using System;
using System.Globalization;
using Xamarin.Forms;

namespace Docunet.Converters
{
    /// <summary>
    /// The corner radius of a round badge: half its size.
    /// </summary>
    public class BadgeRadiusConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ConverterHelper.ToDouble(value) / 2;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
