using System;
using System.Globalization;
using Docunet.Model.Documents;
using Xamarin.Forms;

namespace Docunet.Converters
{
    /// <summary>
    /// True (visible) when the bound group or child collection has children.
    /// </summary>
    public class GroupChildrenToVisibiltyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ConverterHelper.Count(value is IHGroupResponse group ? group.Children : value) > 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
