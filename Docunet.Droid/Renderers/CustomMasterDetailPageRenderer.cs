/*
 * Changes the Android drawer behind a master-detail page so that on tablets in landscape the menu
 * can be pinned open beside the detail, or unpinned so the detail widens and the menu slides over
 * it. Page events for show, pin, unpin-and-hide and unpin-and-show become drawer lock-mode changes
 * and margin adjustments, and each pin change is published through the Prism event aggregator.
 * Rotating to portrait detaches the pin handlers and resets the layout, and rotating back
 * reattaches them. A right swipe that starts near the left edge opens the menu when the drawer is
 * locked closed.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.Res;
using Android.Runtime;
using AndroidX.DrawerLayout.Widget;
using Android.Views;
using Docunet.Custom;
using Docunet.Droid.Renderers;
using Docunet.Events.Layout;
using Prism;
using Prism.Events;
using Prism.Ioc;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.Platform.Android.AppCompat;
using static AndroidX.DrawerLayout.Widget.DrawerLayout;
using static Android.Views.View;

[assembly: ExportRenderer(typeof(CustomMasterDetailPage), typeof(CustomMasterDetailPageRenderer))]
namespace Docunet.Droid.Renderers
{
    public class CustomMasterDetailPageRenderer : MasterDetailPageRenderer
    {
        /// <summary>
        /// Shared state: the page whose events are subscribed and the touch history used for swipe
        /// detection.
        /// </summary>
        CustomMasterDetailPageRendererHandler _handler;
        /// <summary>
        /// Result of CalculateSwipeDirection; only Right leads to any action.
        /// </summary>
        private enum SwipeDirection
        {
            Up = 1,
            Right,
            Down,
            Left
        }

        IEventAggregator eventAggregator;
        /// <summary>
        /// Resolved from the Prism container on first use, then cached.
        /// </summary>
        private IEventAggregator EventAggregator
        {
            get
            {
                if (eventAggregator == null)
                {
                    eventAggregator = PrismApplicationBase.Current.Container.Resolve(typeof(IEventAggregator)) as IEventAggregator;
                }
                return eventAggregator;
            }
        }

        const int DefaultMasterSize = 320;
        const int DefaultSmallMasterSize = 240;
        /// <summary>
        /// Whether the detail was expanded when the device turned to portrait, so that landscape
        /// can restore it.
        /// </summary>
        bool LandscapeViewExpanded = false;
        /// <summary>
        /// True while the menu is unpinned and the detail widened; it chooses the lock mode during
        /// drags and enables swipe tracking in landscape.
        /// </summary>
        bool ViewExpand = false;
        bool JustRotated = false;
        /// <summary>
        /// Last orientation acted on, read by the drawer handlers and ShowMaster.
        /// </summary>
        Configuration config = new Configuration();

        /// <summary>
        /// Converts the screen width from pixels to dp and caps it. Below 240 the width itself is
        /// used, 240 to 319 gives 240, and 320 or more gives 320; e.g. 800 gives 320, 300 gives
        /// 240, 200 gives 200.
        /// </summary>
        private double DefaultWidthMaster
        {
            get
            {
                var scale = this.Resources.DisplayMetrics.WidthPixels;
                var pixels = Context.FromPixels(scale);
                return (pixels < DefaultSmallMasterSize)
                    ? pixels
                    : ((pixels < DefaultMasterSize)
                        ? DefaultSmallMasterSize
                        : DefaultMasterSize);
            }
        }

        public CustomMasterDetailPageRenderer(Context context) : base(context)
        {
            _handler = new CustomMasterDetailPageRendererHandler(context);
        }

        /// <summary>
        /// Without a context argument, both remaining constructors fall back to the global
        /// Forms.Context.
        /// </summary>
        public CustomMasterDetailPageRenderer()
        {
            _handler = new CustomMasterDetailPageRendererHandler(Forms.Context);
        }

        [Obsolete]
        public CustomMasterDetailPageRenderer(IntPtr handle, JniHandleOwnership transfer)
        {
            _handler = new CustomMasterDetailPageRendererHandler(Forms.Context);
        }

        /// <summary>
        /// ShowMaster is subscribed on every device. The pin handlers and drawer listeners are
        /// added only on a tablet that is not in portrait, matching what OnConfigurationChanged
        /// does on rotation.
        /// </summary>
        protected override void OnElementChanged(VisualElement oldElement, VisualElement newElement)
        {
            base.OnElementChanged(oldElement, newElement);

            if (newElement != null)
            {
                config.Orientation = this.Resources.Configuration.Orientation;
                _handler.FormsElement = newElement as CustomMasterDetailPage;
                _handler.FormsElement.OnShowMaster += this.ShowMaster;
                if (IsTablet())
                {
                    if (config.Orientation != Orientation.Portrait)
                    {
                        _handler.FormsElement.OnPinMaster += this.PinMaster;
                        _handler.FormsElement.OnUnpinAndHideMaster += this.UnpinAndHideMaster;
                        _handler.FormsElement.OnUnpinAndShowMaster += this.UnpinAndShowMaster;
                        DrawerClosed += CustomMasterDetailPageRenderer_DrawerClosed;
                        DrawerStateChanged += CustomMasterDetailPageRenderer_DrawerStateChanged;
                    }
                    else
                        return;
                }
            }
        }

        /// <summary>
        /// In tablet landscape, each close locks the start drawer closed so the built-in edge drag
        /// cannot reopen it.
        /// </summary>
        private void CustomMasterDetailPageRenderer_DrawerClosed(object sender, DrawerClosedEventArgs e)
        {
            if ((config.Orientation != Orientation.Portrait) && IsTablet())
            {
                this.SetDrawerLockMode(LockModeLockedClosed, (int)Android.Views.GravityFlags.Start);
            }
        }

        /// <summary>
        /// Once a drag begins (any non-idle state), the lock follows the pin state: unpinned leaves
        /// the start drawer free, and pinned locks every drawer open so it cannot be dragged shut.
        /// </summary>
        private void CustomMasterDetailPageRenderer_DrawerStateChanged(object sender, DrawerStateChangedEventArgs e)
        {
            if ((config.Orientation != Orientation.Portrait) && IsTablet())
            {
                if (e.NewState != StateIdle)
                {
                    if (ViewExpand)
                    {
                        this.SetDrawerLockMode(LockModeUnlocked, (int)Android.Views.GravityFlags.Start);
                    }
                    else
                    {
                        this.SetDrawerLockMode(LockModeLockedOpen);
                    }
                }
            }
        }

        /// <summary>
        /// In landscape this opens the drawer directly, first unlocking it when a tablet is
        /// unpinned. In portrait it sets IsPresented on the page instead.
        /// </summary>
        public void ShowMaster(object sender = null, EventArgs ev = null)
        {
            if (IsTablet() && ViewExpand)
                this.SetDrawerLockMode(LockModeUnlocked, (int)Android.Views.GravityFlags.Start);

            if (config.Orientation != Orientation.Portrait)
            {
                this.OpenDrawer((int)Android.Views.GravityFlags.Start);
            }
            else
            {
                (_handler.FormsElement as MasterDetailPage).IsPresented = true;
            }
        }

        /// <summary>
        /// Widens the detail, unlocks and closes the drawers, and locks the start drawer closed
        /// only after a 500 ms wait. It then publishes false.
        /// </summary>
        public async void UnpinAndHideMaster(object sender = null, EventArgs ev = null)
        {
            if (IsTablet())
            {
                ResizeDetailPanel(true);
                this.SetDrawerLockMode(LockModeUnlocked);
                this.CloseDrawers();
                await Task.Delay(500);
                this.SetDrawerLockMode(LockModeLockedClosed, (int)Android.Views.GravityFlags.Start);
                EventAggregator.GetEvent<PinChangedEvent>().Publish(false);
            }
        }

        /// <summary>
        /// Locks every drawer open and clears the negative margins so the content sits beside the
        /// menu, then publishes true.
        /// </summary>
        public void PinMaster(object sender = null, EventArgs ev = null)
        {
            if (IsTablet())
            {
                this.SetDrawerLockMode(LockModeLockedOpen);
                ResizeDetailPanel(false);
                EventAggregator.GetEvent<PinChangedEvent>().Publish(true);
            }
        }

        /// <summary>
        /// Widens the detail, unlocks the start drawer and opens it after 500 ms, so the menu
        /// floats over the content. It publishes false because the menu is not pinned.
        /// </summary>
        public async void UnpinAndShowMaster(object sender = null, EventArgs ev = null)
        {
            if (IsTablet())
            {
                ResizeDetailPanel(true);
                this.SetDrawerLockMode(LockModeUnlocked, (int)Android.Views.GravityFlags.Start);
                await Task.Delay(500);
                this.OpenDrawer((int)Android.Views.GravityFlags.Start);
                EventAggregator.GetEvent<PinChangedEvent>().Publish(false);
            }
        }

        /// <summary>
        /// Records the expand flag that other handlers read. Expanding gives the first child
        /// negative left and right margins of half the menu width in pixels, so it grows by the
        /// whole width; e.g. 320 dp at density 2 is 640 px, giving margins of -320. Collapsing
        /// restores zero, and RequestLayout applies either change.
        /// </summary>
        void ResizeDetailPanel(bool expand)
        {
            ViewExpand = expand;
            if (ViewExpand)
            {
                var visualElement = GetChildAt(0);

                var layoutParams = (ViewGroup.MarginLayoutParams)visualElement.LayoutParameters;
                var scale = this.Resources.DisplayMetrics.Density;
                var width = DefaultWidthMaster * scale;
                layoutParams.LeftMargin = Convert.ToInt32(-width / 2);
                layoutParams.RightMargin = Convert.ToInt32(-width / 2);
                GetChildAt(0).LayoutParameters = layoutParams;
            }
            else
            {
                var layoutParams = (ViewGroup.MarginLayoutParams)GetChildAt(0).LayoutParameters;
                layoutParams.LeftMargin = 0;
                layoutParams.RightMargin = 0;
                GetChildAt(0).LayoutParameters = layoutParams;
            }
            GetChildAt(0).RequestLayout();
        }

        /// <summary>
        /// On tablets, turning to portrait detaches the pin and drawer handlers, zeroes the
        /// margins, saves the expand state and unlocks the drawer. Turning to landscape reattaches
        /// them and reapplies unpin-and-hide if the detail had been expanded.
        /// </summary>
        protected override void OnConfigurationChanged(Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
            if (IsTablet())
            {
                if (newConfig.Orientation == Orientation.Portrait && IsTablet())
                {
                    _handler.FormsElement.OnPinMaster -= this.PinMaster;
                    _handler.FormsElement.OnUnpinAndHideMaster -= this.UnpinAndHideMaster;
                    _handler.FormsElement.OnUnpinAndShowMaster -= this.UnpinAndShowMaster;
                    DrawerClosed -= CustomMasterDetailPageRenderer_DrawerClosed;
                    DrawerStateChanged -= CustomMasterDetailPageRenderer_DrawerStateChanged;

                    var layoutParams = (ViewGroup.MarginLayoutParams)GetChildAt(0).LayoutParameters;
                    layoutParams.LeftMargin = 0;
                    layoutParams.RightMargin = 0;
                    GetChildAt(0).LayoutParameters = layoutParams;
                    GetChildAt(0).RequestLayout();

                    // Saved before ViewExpand is cleared below, because the landscape branch reads
                    // it.
                    LandscapeViewExpanded = ViewExpand;
                    config = newConfig; //Need to set this before making changes to the detail
                    ViewExpand = false;
                    this.SetDrawerLockMode(LockModeUnlocked);
                }
                else if (newConfig.Orientation == Orientation.Landscape && IsTablet())
                {
                    _handler.FormsElement.OnPinMaster += this.PinMaster;
                    _handler.FormsElement.OnUnpinAndHideMaster += this.UnpinAndHideMaster;
                    _handler.FormsElement.OnUnpinAndShowMaster += this.UnpinAndShowMaster;
                    DrawerClosed += CustomMasterDetailPageRenderer_DrawerClosed;
                    DrawerStateChanged += CustomMasterDetailPageRenderer_DrawerStateChanged;

                    if (LandscapeViewExpanded)
                        UnpinAndHideMaster();

                    config = newConfig; //Need to set this after making changes
                }
            }
        }

        /// <summary>
        /// Touch points are tracked only while unpinned or when App.Orientation reports portrait.
        /// On a move, if the points show a rightward swipe that began less than 200 px from the
        /// left and the start drawer is locked closed, the menu is shown. The base result is always
        /// returned, so the drawer still sees the gesture.
        /// </summary>
        public override bool OnInterceptTouchEvent(MotionEvent ev)
        {
            if (ViewExpand || App.Orientation == DisplayOrientation.Portrait)
            {
                switch (ev.Action)
                {
                    case MotionEventActions.Down:
                        _handler.CoordinateHistory.Enqueue((ev.RawX, ev.RawY));
                        break;
                    case MotionEventActions.Move:
                        _handler.CoordinateHistory.Enqueue((ev.RawX, ev.RawY));

                        var dir = CalculateSwipeDirection();
                        if (dir == SwipeDirection.Right)
                        {
                            if (this.GetDrawerLockMode((int)Android.Views.GravityFlags.Start) == LockModeLockedClosed &&
                            _handler.CoordinateHistory.ToArray()[0].Item1 < 200)
                            {
                                // A fresh queue needs more than ten new points before this can
                                // fire again within the same swipe.
                                _handler.CoordinateHistory = new Queue<(float, float)>();
                                this.ShowMaster();
                            }
                        }

                        break;
                    case MotionEventActions.Up:
                        _handler.CoordinateHistory.Clear();
                        break;
                }
            }

            return base.OnInterceptTouchEvent(ev);
        }

        /// <summary>
        /// Returns Left until more than ten points are queued, then compares the first and last
        /// point. The larger travel decides, and ties go horizontal. E.g. start (50,400) and end
        /// (250,420) give dx -200 and dy -20, so the result is Right.
        /// </summary>
        SwipeDirection CalculateSwipeDirection()
        {
            SwipeDirection direction = SwipeDirection.Left;

            if (_handler.CoordinateHistory.Count > 10)
            {
                var array = _handler.CoordinateHistory.ToArray();

                var startXCoordinate = array[0].Item1;
                var startYCoordinate = array[0].Item2;
                var endingXCoordinate = array[array.Length - 1].Item1;
                var endingYCoordinate = array[array.Length - 1].Item2;
                var differenceXValue = startXCoordinate - endingXCoordinate;
                var differenceYValue = startYCoordinate - endingYCoordinate;

                SwipeDirection horizontal = SwipeDirection.Left;
                SwipeDirection vertical = SwipeDirection.Down;

                if (differenceXValue < 0)
                    horizontal = SwipeDirection.Right;
                if (differenceYValue > 0)
                    vertical = SwipeDirection.Up;

                if (System.Math.Abs(differenceYValue) > System.Math.Abs(differenceXValue)) direction = vertical;
                else direction = horizontal;
            }
            return direction;

        }

        /// <summary>
        /// Every idiom other than phone counts here, so desktop, TV and unknown are also treated as
        /// tablets.
        /// </summary>
        public bool IsTablet()
        {
            return DeviceInfo.Idiom != DeviceIdiom.Phone;
        }

        /// <summary>
        /// Multiplies by the system display density and truncates; e.g. 10 dp at density 2.625
        /// gives 26 px.
        /// </summary>
        public static int dpToPx(int dp)
        {
            return (int)(dp * Android.Content.Res.Resources.System.DisplayMetrics.Density);
        }
    }
}
