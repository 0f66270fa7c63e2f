using System;
using System.Globalization;
using Xamarin.Forms;

namespace Dordetro.Core.Converters
{
    /// <summary>
    /// A collapsed flag to the FontAwesome glyph of its expander: chevron right when collapsed, down when open.
    /// </summary>
    public class CollapsedConverter : IValueConverter
    {
        public const string Expanded = "\uf078";
        public const string Collapsed = "\uf054";

        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool collapsed && collapsed ? Collapsed : Expanded;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
