using System;
using System.Globalization;
using Docunet.Model.Documents;
using Xamarin.Forms;

namespace Docunet.Converters
{
    /// <summary>
    /// The title of a row in the contents tree: the item's TableTitle. The parameter (the library
    /// grid) is not needed.
    /// </summary>
    public class TableContentsTitleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is IGroupItem item ? item.TableTitle : value?.ToString() ?? string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
