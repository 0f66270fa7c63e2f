using System;
using System.Globalization;
using Xamarin.Forms;

namespace Docunet.Converters
{
    /// <summary>
    /// True when the bound list (or count) has more items than the parameter (0 when no
    /// parameter), e.g. parameter 1 shows a view only for lists of two or more.
    /// </summary>
    public class ListCountConverterWithParameter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ConverterHelper.Count(value) > ConverterHelper.ToInt(parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
