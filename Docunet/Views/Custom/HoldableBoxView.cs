using System;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;

namespace Docunet.Views.Custom
{
    /// <summary>
    /// A transparent touch area that tells a long press from a short press. The platform renderer
    /// (or the headless driver, as the device's stand-in) reports the press through SendLongPress
    /// and SendShortPress; both events carry the box's BindingContext as ItemData. Plain taps stay
    /// with the TapGestureRecognizers the callers add.
    /// </summary>
    public class HoldableBoxView : BoxView
    {
        public HoldableBoxView()
        {
            BackgroundColor = Color.Transparent;
        }

        public event EventHandler<ItemHoldingEventArgs> LongPress;

        public event EventHandler<Syncfusion.ListView.XForms.ItemTappedEventArgs> ShortPress;

        public void SendLongPress()
        {
            if (IsEnabled)
            {
                LongPress?.Invoke(this, new ItemHoldingEventArgs(BindingContext));
            }
        }

        public void SendShortPress()
        {
            if (IsEnabled)
            {
                ShortPress?.Invoke(this, new Syncfusion.ListView.XForms.ItemTappedEventArgs(BindingContext));
            }
        }
    }
}
