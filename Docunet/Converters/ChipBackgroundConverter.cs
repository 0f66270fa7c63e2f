using System;
using System.Globalization;
using Xamarin.Forms;

namespace Docunet.Converters
{
    /// <summary>
    /// The fill of a filter chip: the highlight colour when the chip is checked, the inactive
    /// background when not. The parameter (the chip) is not needed.
    /// </summary>
    public class ChipBackgroundConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ConverterHelper.Colour(value is bool b && b ? "activeHighlight" : "inactiveBackground");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
