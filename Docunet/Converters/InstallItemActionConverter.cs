using System;
using System.Globalization;
using Xamarin.Forms;

namespace Docunet.Converters
{
    /// <summary>
    /// The state of a row in the installed list: "update" gives "Update available", "delete"
    /// gives "Removal pending", anything else "Installed".
    /// </summary>
    public class InstallItemActionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value as string)
            {
                case "update":
                    return "Update available";
                case "delete":
                    return "Removal pending";
                default:
                    return "Installed";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
