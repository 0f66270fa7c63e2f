using System;
using System.Globalization;
using Docunet.Model.Documents;
using Docunet.Services;
using Xamarin.Forms;

namespace Docunet.Converters
{
    /// <summary>
    /// The book image of an update row: red for a mandatory document, yellow for an optional one.
    /// The value is the document or its Mandatory flag.
    /// </summary>
    public class MandatoryDocumentToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool mandatory = value is IDocumentResponse document ? document.Mandatory : value is bool b && b;
            return ImageSource.FromFile(StaticMethods.GetImagePath(mandatory ? "ic_book_red.png" : "ic_book_yellow.png"));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
