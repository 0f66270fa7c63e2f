using System;
using System.Globalization;
using Docunet.Model.Documents;
using Xamarin.Forms;

namespace Docunet.Converters
{
    /// <summary>
    /// The FontAwesome glyph before a breadcrumb: a house for the home crumb, a chevron for the
    /// others.
    /// </summary>
    public class BreadcrumbIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is BreadcrumbItem item && item.IsHome ? "\uf015" : "\uf105";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
