using System;
using System.Globalization;
using Dordetro.Core.Extensions;
using Xamarin.Forms;

namespace Docunet.Converters
{
    /// <summary>
    /// Base of the text size converters: a label's named size multiplied by the bound text scale
    /// factor (1.0 to 2.0, from the text size setting).
    /// </summary>
    public abstract class ScaledTextSizeConverter : IValueConverter
    {
        private readonly DordetroNamedSize namedSize;

        protected ScaledTextSizeConverter(DordetroNamedSize namedSize)
        {
            this.namedSize = namedSize;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return CustomNamedSizeExtension.CalculateSize(namedSize, typeof(Label)) * ConverterHelper.Scale(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
