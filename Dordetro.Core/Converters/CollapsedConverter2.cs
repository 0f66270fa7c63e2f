using System;
using System.Globalization;

namespace Dordetro.Core.Converters
{
    /// <summary>
    /// An expanded flag (IsExpanded) to the glyph of its expander.
    /// </summary>
    public class CollapsedConverter2 : CollapsedConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool expanded && expanded ? Expanded : Collapsed;
        }
    }
}
