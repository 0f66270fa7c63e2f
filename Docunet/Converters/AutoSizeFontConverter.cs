using System;
using System.Globalization;
using Xamarin.Forms;

namespace Docunet.Converters
{
    /// <summary>
    /// A font size that shrinks for long text: the parameter (default 16) up to 20 characters,
    /// one point less for every further 5 characters, never below 10.
    /// </summary>
    public class AutoSizeFontConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double size = parameter == null ? 16 : ConverterHelper.ToDouble(parameter);
            int length = value?.ToString().Length ?? 0;
            return Math.Max(10, size - Math.Max(0, length - 20) / 5);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
