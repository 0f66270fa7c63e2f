using System;
using System.Globalization;
using Xamarin.Forms;

namespace Docunet.Converters
{
    /// <summary>
    /// The read-and-sign count shown on a badge: the number when above zero, empty otherwise.
    /// </summary>
    public class ReadAndSignCountConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int count = ConverterHelper.Count(value);
            return count > 0 ? count.ToString(CultureInfo.CurrentCulture) : string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
