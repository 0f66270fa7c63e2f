using System;
using System.Globalization;
using Docunet.Model.Documents;
using Xamarin.Forms;

namespace Docunet.Converters
{
    /// <summary>
    /// True (progress bar shown) while a document downloads: for a document, started and not yet
    /// complete; for a flag, the flag itself.
    /// </summary>
    public class ProgressBarVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is IDocumentResponse document)
            {
                return document.DownloadStarted && !document.DownloadComplete;
            }
            return value is bool b && b;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
