using System;
using System.Globalization;
using Docunet.ViewModels.TabbedPages;
using Xamarin.Forms;

namespace Docunet.Converters
{
    /// <summary>
    /// The colour of a profile's user icon in the settings list: the highlight colour for the
    /// signed-in profile (its DeviceID equals the settings view model's CurrentDeviceId, read
    /// from the parameter's BindingContext), the inactive text colour for the others.
    /// </summary>
    public class CurrentUserConverterPCL : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string current = ((parameter as BindableObject)?.BindingContext as SettingsPageViewModel)?.CurrentDeviceId;
            bool isCurrent = current != null && current.Equals(value as string);
            return ConverterHelper.Colour(isCurrent ? "activeHighlight" : "inactiveText");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
