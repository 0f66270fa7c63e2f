using System;
using System.Globalization;
using Xamarin.Forms;

namespace Docunet.Converters
{
    /// <summary>
    /// The text of the update-all button: "Cancel All" while documents are installing, "Update
    /// All" otherwise.
    /// </summary>
    public class BoolToUpdateOrCancelAllDocumentsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool installing && installing ? "Cancel All" : "Update All";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
