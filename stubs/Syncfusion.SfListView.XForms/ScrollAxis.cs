// Stand-in for the Syncfusion GridCommon part of the Syncfusion Xamarin packages
// (Syncfusion.GridCommon.ScrollAxis), written from the app's callers.
using System;

namespace Syncfusion.GridCommon.ScrollAxis
{
    public class ScrollChangedEventArgs : EventArgs
    {
    }

    public abstract class ScrollAxisBase
    {
        public event EventHandler<ScrollChangedEventArgs> Changed;

        internal void RaiseChanged()
        {
            Changed?.Invoke(this, new ScrollChangedEventArgs());
        }
    }

    /// <summary>A scroll axis measured in pixels: the whole extent and the visible part.</summary>
    public class PixelScrollAxis : ScrollAxisBase
    {
        public double TotalExtent { get; internal set; }
        public double ScrollPageSize { get; internal set; }
    }
}
