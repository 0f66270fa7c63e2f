/*
 * A one-way binding converter that turns any bound value, through its text form, into a visibility
 * flag.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Docunet.Converters
{
    /// <summary>
    /// True (visible) when a branding page address is set.
    /// </summary>
    public class BrandingPageToVisibileConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null, empty or whitespace-only text gives false, and the view stays hidden.
            return !string.IsNullOrWhiteSpace(value?.ToString());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
