using System;
using System.Globalization;
using Xamarin.Forms;

namespace Docunet.Converters
{
    /// <summary>
    /// The colour of the search previous and next buttons: the highlight colour when there are
    /// search results (as for EnableSearchButtonsConverter), the disabled colour otherwise.
    /// </summary>
    public class SearchButtonsColourConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool enabled = value is bool b ? b : ConverterHelper.Count(value) > 0;
            return ConverterHelper.Colour(enabled ? "activeHighlight" : "disabledHighlight");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
