using System.Collections;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace Docunet.Converters
{
    /// <summary>
    /// Shared pieces of the converters: theme colours from the application resources, and bound
    /// values read as numbers or counts.
    /// </summary>
    internal static class ConverterHelper
    {
        /// <summary>
        /// The theme colour with this key, or Color.Default when the key is not loaded.
        /// </summary>
        public static Color Colour(string key)
        {
            var resources = Application.Current?.Resources;
            return resources != null && resources.TryGetValue(key, out var value) && value is Color colour ? colour : Color.Default;
        }

        /// <summary>
        /// A count from a number, a numeric text or a collection; anything else counts 0.
        /// </summary>
        public static int Count(object value)
        {
            switch (value)
            {
                case null:
                    return 0;
                case string text:
                    return ToInt(text);
                case ICollection collection:
                    return collection.Count;
                case IEnumerable items:
                    return items.Cast<object>().Count();
                default:
                    return ToInt(value);
            }
        }

        public static int ToInt(object value)
        {
            return (int)ToDouble(value);
        }

        /// <summary>
        /// A number from a numeric value or an invariant numeric text; anything else gives 0.
        /// </summary>
        public static double ToDouble(object value)
        {
            if (value is double d)
            {
                return d;
            }
            if (value is System.IConvertible && !(value is string))
            {
                return System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
            }
            return double.TryParse(value?.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out var parsed) ? parsed : 0;
        }

        /// <summary>
        /// A text scale factor; a missing or non-positive one counts as 1.
        /// </summary>
        public static double Scale(object value)
        {
            double scale = ToDouble(value);
            return scale > 0 ? scale : 1;
        }
    }
}
