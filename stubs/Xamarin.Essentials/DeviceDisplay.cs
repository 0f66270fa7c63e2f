// Stand-in for the Xamarin.Essentials package (1.8.1): DeviceDisplay, the display of a landscape tablet.
using System;

namespace Xamarin.Essentials
{
    public static class DeviceDisplay
    {
        /// <summary>
        /// Fixed at a 2560 by 1600, density 2, landscape display until SetMainDisplayInfo is
        /// called; Xamarin.Essentials reads the device's actual display instead.
        /// </summary>
        public static DisplayInfo MainDisplayInfo { get; private set; } = new DisplayInfo(2560, 1600, 2, DisplayOrientation.Landscape);

        public static event EventHandler<DisplayInfoChangedEventArgs> MainDisplayInfoChanged;

        /// <summary>The device stand-in's hook (rotation): sets MainDisplayInfo and raises MainDisplayInfoChanged.</summary>
        public static void SetMainDisplayInfo(DisplayInfo displayInfo)
        {
            MainDisplayInfo = displayInfo;
            MainDisplayInfoChanged?.Invoke(null, new DisplayInfoChangedEventArgs(displayInfo));
        }
    }

    public struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density, DisplayOrientation orientation)
        {
            Width = width;
            Height = height;
            Density = density;
            Orientation = orientation;
        }

        /// <summary>In pixels.</summary>
        public double Width { get; }

        /// <summary>In pixels.</summary>
        public double Height { get; }

        public double Density { get; }

        public DisplayOrientation Orientation { get; }

        public override string ToString() => $"{Width}x{Height} @{Density} {Orientation}";
    }

    public enum DisplayOrientation
    {
        Unknown,
        Portrait,
        Landscape
    }

    public class DisplayInfoChangedEventArgs : EventArgs
    {
        public DisplayInfoChangedEventArgs(DisplayInfo displayInfo)
        {
            DisplayInfo = displayInfo;
        }

        public DisplayInfo DisplayInfo { get; }
    }
}
