using System;
using System.Globalization;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;

namespace Docunet.Converters
{
    /// <summary>
    /// The held list item of a list's ItemHolding event, for a command parameter.
    /// </summary>
    public class ItemHoldingEventArgsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value as ItemHoldingEventArgs)?.ItemData;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
