using System;
using System.Globalization;
using Xamarin.Forms;

namespace Docunet.Converters
{
    /// <summary>
    /// The action of an update row as a word: "update" gives "Update", "delete" gives "Delete",
    /// anything else "Install".
    /// </summary>
    public class UpdateItemActionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ActionText(value as string);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public static string ActionText(string action)
        {
            switch (action)
            {
                case "update":
                    return "Update";
                case "delete":
                    return "Delete";
                default:
                    return "Install";
            }
        }
    }
}
