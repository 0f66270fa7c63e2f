using System;
using System.Globalization;
using Xamarin.Forms;

namespace Docunet.Converters
{
    /// <summary>
    /// The background of a group header in the update lists by its Level: the list header colour
    /// at the top level, the secondary header colour one level down, the child colour below.
    /// </summary>
    public class HeaderLevelToColourConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (ConverterHelper.ToInt(value))
            {
                case 0:
                    return ConverterHelper.Colour("listHeaderBackground");
                case 1:
                    return ConverterHelper.Colour("listHeaderSecondaryBackground");
                default:
                    return ConverterHelper.Colour("listChildBackground");
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
