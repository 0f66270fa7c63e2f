/*
 * XAML markup extension that turns a DordetroNamedSize into a font size in points. ProvideValue
 * resolves the Xamarin.Forms control type named by TargetType, then CalculateSize produces the
 * value. On UWP it first shifts the size one step down. It then maps the size to an upper and a
 * lower Xamarin.Forms NamedSize plus an Action. The result comes from the platform sizes of those
 * two: their midpoint, or an extrapolation of half a step, one step or a step and a half beyond
 * them.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dordetro.Core.Extensions
{
    /// <summary>
    /// Maps a DordetroNamedSize to a point size by blending the platform's built-in named sizes, so
    /// the scale has finer steps than Xamarin.Forms offers.
    /// </summary>
    [ContentProperty("NamedSize")]
    public class CustomNamedSizeExtension : IMarkupExtension
    {
        /// <summary>
        /// This nested enum shadows System.Action inside the class, so Action here always means
        /// this enum, not a delegate.
        /// </summary>
        private enum Action
        {
            Average,
            Increment,
            Decrement,
            DecrementOne,
            DecrementTwo
        }
        /// <summary>
        /// Marked as the content property, so markup content sets this value.
        /// </summary>
        public DordetroNamedSize NamedSize { get; set; }

        /// <summary>
        /// Simple name of a type in the Xamarin.Forms namespace, e.g. "Button"; defaults to Label.
        /// </summary>
        public string TargetType { get; set; } = "Label";

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            var type = typeof(Label);
            var originalLabelTypeString = type.AssemblyQualifiedName;
            var prefix = type.Namespace;
            // Swaps only the type name inside Label's assembly-qualified name, e.g. "Button" gives
            // "Xamarin.Forms.Button, Xamarin.Forms.Core, ...", so the target type must live in the
            // same assembly as Label.
            var targetLabelString = originalLabelTypeString.Replace(prefix + ".Label", prefix + "." + TargetType);

            try
            {
                // Type.GetType returns null rather than throwing when the name does not resolve,
                // so type can be null from here on; the catch covers only names it rejects
                // outright.
                type = Type.GetType(targetLabelString);
            }
            catch (Exception) { }

            return CalculateSize(NamedSize, type);
        }

        public static double CalculateSize(DordetroNamedSize namedSize, Type targetType)
        {
            if (Device.RuntimePlatform == Device.UWP)
            {
                // UWP sizes move one step smaller before the mapping, so e.g. Large on UWP is
                // computed as Medium.
                namedSize = TranslateUWPSizes(namedSize);
            }

            var (upper, lower, action) = GetUpperAndLowerSizes(namedSize);
            return CalculateFontSize(upper, lower, action, targetType);
        }

        /// <summary>
        /// Moves each size one step down the scale. MicroTiny, Tiny and VeryTiny all end up as
        /// VeryTiny, and Default stays Default.
        /// </summary>
        private static DordetroNamedSize TranslateUWPSizes(DordetroNamedSize size)
        {
            switch (size)
            {
                case DordetroNamedSize.Default:
                    return DordetroNamedSize.Default;
                case DordetroNamedSize.VeryLarge:
                    return DordetroNamedSize.LargeMedium;
                case DordetroNamedSize.Large:
                    return DordetroNamedSize.Medium;
                case DordetroNamedSize.LargeMedium:
                    return DordetroNamedSize.MediumSmall;
                case DordetroNamedSize.Medium:
                    return DordetroNamedSize.Small;
                case DordetroNamedSize.MediumSmall:
                    return DordetroNamedSize.SmallMicro;
                case DordetroNamedSize.Small:
                    return DordetroNamedSize.Micro;
                case DordetroNamedSize.SmallMicro:
                    return DordetroNamedSize.MicroTiny;
                case DordetroNamedSize.Micro:
                    return DordetroNamedSize.Tiny;
                case DordetroNamedSize.MicroTiny:
                    return DordetroNamedSize.VeryTiny;
                case DordetroNamedSize.Tiny:
                    return DordetroNamedSize.VeryTiny;
                case DordetroNamedSize.VeryTiny:
                    return DordetroNamedSize.VeryTiny;
                default:
                    return DordetroNamedSize.Default;
            }
        }

        /// <summary>
        /// Every pair uses only Default, Large, Medium, Small or Micro, names that Xamarin.Forms
        /// NamedSize also defines, so GetNamedSize can parse them. An equal pair gives that size
        /// itself; an adjacent pair is blended or extrapolated according to the Action.
        /// </summary>
        private static (DordetroNamedSize upper, DordetroNamedSize lower, Action action) GetUpperAndLowerSizes(DordetroNamedSize size)
        {
            switch (size)
            {
                case DordetroNamedSize.Default:
                    return (DordetroNamedSize.Default, DordetroNamedSize.Default, Action.Average);
                case DordetroNamedSize.VeryLarge:
                    return (DordetroNamedSize.Large, DordetroNamedSize.Medium, Action.Increment);
                case DordetroNamedSize.Large:
                    return (DordetroNamedSize.Large, DordetroNamedSize.Large, Action.Average);
                case DordetroNamedSize.LargeMedium:
                    // After TranslateUWPSizes, only VeryLarge arrives here as LargeMedium, so on
                    // UWP it lands half a step above Medium instead of between Large and Medium.
                    if (Device.RuntimePlatform == Device.UWP)
                    {
                        return (DordetroNamedSize.Medium, DordetroNamedSize.Small, Action.Increment);
                    }

                    return (DordetroNamedSize.Large, DordetroNamedSize.Medium, Action.Average);
                case DordetroNamedSize.Medium:
                    return (DordetroNamedSize.Medium, DordetroNamedSize.Medium, Action.Average);
                case DordetroNamedSize.MediumSmall:
                    return (DordetroNamedSize.Medium, DordetroNamedSize.Small, Action.Average);
                case DordetroNamedSize.Small:
                    return (DordetroNamedSize.Small, DordetroNamedSize.Small, Action.Average);
                case DordetroNamedSize.SmallMicro:
                    return (DordetroNamedSize.Small, DordetroNamedSize.Micro, Action.Average);
                case DordetroNamedSize.Micro:
                    return (DordetroNamedSize.Micro, DordetroNamedSize.Micro, Action.Average);
                case DordetroNamedSize.MicroTiny:
                    // The three smallest sizes extrapolate below Micro by half, one, and one and a
                    // half times the Small-to-Micro gap; with Small 14 and Micro 10, MicroTiny,
                    // Tiny and VeryTiny come to 8, 6 and 4.
                    return (DordetroNamedSize.Small, DordetroNamedSize.Micro, Action.Decrement);
                case DordetroNamedSize.Tiny:
                    return (DordetroNamedSize.Small, DordetroNamedSize.Micro, Action.DecrementOne);
                case DordetroNamedSize.VeryTiny:
                    return (DordetroNamedSize.Small, DordetroNamedSize.Micro, Action.DecrementTwo);
                default:
                    return (DordetroNamedSize.Default, DordetroNamedSize.Default, Action.Average);
            }
        }

        private static double CalculateFontSize(DordetroNamedSize upper, DordetroNamedSize lower, Action action, Type targetType)
        {
            switch (action)
            {
                case Action.Average:
                    return GetAverageSize(upper, lower, targetType);
                case Action.Increment:
                    return GetIncrementedSize(upper, lower, targetType);
                case Action.Decrement:
                    return GetDecrementedSize(upper, lower, targetType);
                case Action.DecrementOne:
                    return GetDecrementedOneSize(upper, lower, targetType);
                case Action.DecrementTwo:
                    return GetDecrementedTwoSize(upper, lower, targetType);
                default:
                    return GetAverageSize(DordetroNamedSize.Default, DordetroNamedSize.Default, targetType);
            }
        }

        private static double GetAverageSize(DordetroNamedSize upper, DordetroNamedSize lower, Type targetType)
        {
            if (upper == lower)
            {
                return GetNamedSize(upper, targetType);
            }

            // Midpoint of the two sizes, e.g. Small 14 and Micro 10 give 12 for SmallMicro.
            return new[] { GetNamedSize(upper, targetType), GetNamedSize(lower, targetType) }.Average();
        }

        private static double GetIncrementedSize(DordetroNamedSize upper, DordetroNamedSize lower, Type targetType)
        {
            var upperDefault = GetNamedSize(upper, targetType);
            var lowerDefault = GetNamedSize(lower, targetType);
            var difference = upperDefault - lowerDefault;
            // Extrapolates half a gap above upper: Large 22 and Medium 16 give 22 + 3 = 25 for
            // VeryLarge.
            return upperDefault + (difference / 2);
        }

        private static double GetDecrementedSize(DordetroNamedSize upper, DordetroNamedSize lower, Type targetType)
        {
            var upperDefault = GetNamedSize(upper, targetType);
            var lowerDefault = GetNamedSize(lower, targetType);
            var difference = upperDefault - lowerDefault;
            // Half a gap below lower: 10 - 4/2 = 8.
            return lowerDefault - (difference / 2);
        }

        private static double GetDecrementedOneSize(DordetroNamedSize upper, DordetroNamedSize lower, Type targetType)
        {
            var upperDefault = GetNamedSize(upper, targetType);
            var lowerDefault = GetNamedSize(lower, targetType);
            var difference = upperDefault - lowerDefault;
            // One whole gap below lower: 10 - 4 = 6.
            return lowerDefault - difference;
        }

        private static double GetDecrementedTwoSize(DordetroNamedSize upper, DordetroNamedSize lower, Type targetType)
        {
            var upperDefault = GetNamedSize(upper, targetType);
            var lowerDefault = GetNamedSize(lower, targetType);
            var difference = upperDefault - lowerDefault;
            // One and a half gaps below lower: 10 - (4 + 2) = 4.
            return lowerDefault - (difference + (difference / 2));
        }

        private static double GetNamedSize(DordetroNamedSize size, Type targetType)
        {
            NamedSize newSize;
            // Matches by enum name. If parsing fails, TryParse leaves newSize at its default,
            // NamedSize.Default, and the return value is ignored.
            Enum.TryParse(size.ToString(), out newSize);
            // Device.GetNamedSize answers per platform and per control type, which is why the
            // resolved target type is passed all the way down.
            return Device.GetNamedSize(newSize, targetType);
        }
    }
}
