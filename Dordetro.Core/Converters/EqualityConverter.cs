/*
 * Converts to true when the bound value and the parameter have equal ToString forms. For example,
 * the int 3 against the parameter "3" gives true, and a null value with no parameter also gives
 * true.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Dordetro.Core.Converters
{
    /// <summary>
    /// True when the bound value equals the converter parameter.
    /// </summary>
    public class EqualityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Equals(value?.ToString(), parameter?.ToString());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
