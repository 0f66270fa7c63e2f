using System;
using System.Globalization;
using Docunet.Model.Documents;
using Xamarin.Forms;

namespace Docunet.Converters
{
    /// <summary>
    /// The message of the empty row of the update and install lists. The value is the row item
    /// (or its Mandatory flag); the parameter "Updates" or "Installs" names the list, e.g. "No
    /// mandatory updates available".
    /// </summary>
    public class MandatoryBoolToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool mandatory = value is IDocumentResponse document ? document.Mandatory : value is bool b && b;
            string kind = "Installs".Equals(parameter) ? "installs" : "updates";
            return $"No {(mandatory ? "mandatory" : "optional")} {kind} available";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
