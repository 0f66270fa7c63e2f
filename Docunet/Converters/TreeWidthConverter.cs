using System;
using System.Globalization;
using Xamarin.Forms;

namespace Docunet.Converters
{
    /// <summary>
    /// The width left for a row of the library tree at its Level: the tree width (320) less 16 per
    /// level of indentation and less the parameter (the width the row's other columns take, e.g.
    /// "92"), never below 0. For a ColumnDefinition.Width target it gives an absolute GridLength.
    /// </summary>
    public class TreeWidthConverter : IValueConverter
    {
        public const double TreeWidth = 320;

        public const double Indentation = 16;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double width = Math.Max(0, TreeWidth - ConverterHelper.ToInt(value) * Indentation - ConverterHelper.ToDouble(parameter));
            if (targetType == typeof(GridLength))
            {
                return new GridLength(width);
            }
            return width;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
