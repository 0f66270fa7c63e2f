using System;
using System.Globalization;
using Docunet.Services;
using Xamarin.Forms;

namespace Docunet.Converters
{
    /// <summary>
    /// The read mark of a read-and-sign row: the read-and-understood image once the document has a
    /// read date, none before.
    /// </summary>
    public class DateReadToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return string.IsNullOrEmpty(value?.ToString()) ? null : ImageSource.FromFile(StaticMethods.GetImagePath("read_understood.png"));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
