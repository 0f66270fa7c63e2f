using System;
using System.Globalization;
using Xamarin.Forms;

namespace Docunet.Converters
{
    /// <summary>
    /// The left margin of an item row in the contents tree by its Level: 16 per level plus 8, so
    /// an item sits inside its group.
    /// </summary>
    public class TOCItemIndentConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return new Thickness(ConverterHelper.ToInt(value) * 16 + 8, 0, 0, 0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
