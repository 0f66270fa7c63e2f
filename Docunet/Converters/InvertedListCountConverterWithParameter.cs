using System;
using System.Globalization;
using Xamarin.Forms;

namespace Docunet.Converters
{
    /// <summary>
    /// True when the bound list (or count) has no more items than the parameter (0 when no
    /// parameter): the opposite of ListCountConverterWithParameter.
    /// </summary>
    public class InvertedListCountConverterWithParameter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ConverterHelper.Count(value) <= ConverterHelper.ToInt(parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
