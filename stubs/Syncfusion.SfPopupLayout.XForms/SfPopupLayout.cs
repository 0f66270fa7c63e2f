// Stand-in for the Syncfusion.SfPopupLayout.XForms package (Syncfusion.XForms.PopupLayout),
// written from the app's callers.
using Xamarin.Forms;

namespace Syncfusion.XForms.PopupLayout
{
    public enum AnimationMode
    {
        Zoom,
        Fade,
        SlideOnLeft,
        SlideOnRight,
        SlideOnTop,
        SlideOnBottom,
        None
    }

    public enum AutoSizeMode
    {
        None,
        Width,
        Height,
        Both
    }

    public enum RelativePosition
    {
        AlignTop,
        AlignToLeftOf,
        AlignToRightOf,
        AlignBottom,
        AlignTopLeft,
        AlignTopRight,
        AlignBottomLeft,
        AlignBottomRight
    }

    /// <summary>The popup itself: while shown, its Content is made from ContentTemplate.</summary>
    public class PopupView : ContentView
    {
        public static readonly BindableProperty ContentTemplateProperty = BindableProperty.Create(nameof(ContentTemplate), typeof(DataTemplate), typeof(PopupView), null);
        /// <summary>
        /// AnimationMode, AutoSizeMode, ShowHeader and ShowFooter are stored only: the popup opens
        /// and closes at once, with no animation, header or footer, whereas the real PopupView
        /// animates and shows a header and footer by default.
        /// </summary>
        public static readonly BindableProperty AnimationModeProperty = BindableProperty.Create(nameof(AnimationMode), typeof(AnimationMode), typeof(PopupView), AnimationMode.Zoom);
        public static readonly BindableProperty AutoSizeModeProperty = BindableProperty.Create(nameof(AutoSizeMode), typeof(AutoSizeMode), typeof(PopupView), AutoSizeMode.None);
        public static readonly BindableProperty ShowHeaderProperty = BindableProperty.Create(nameof(ShowHeader), typeof(bool), typeof(PopupView), true);
        public static readonly BindableProperty ShowFooterProperty = BindableProperty.Create(nameof(ShowFooter), typeof(bool), typeof(PopupView), true);

        public DataTemplate ContentTemplate { get => (DataTemplate)GetValue(ContentTemplateProperty); set => SetValue(ContentTemplateProperty, value); }
        public AnimationMode AnimationMode { get => (AnimationMode)GetValue(AnimationModeProperty); set => SetValue(AnimationModeProperty, value); }
        public AutoSizeMode AutoSizeMode { get => (AutoSizeMode)GetValue(AutoSizeModeProperty); set => SetValue(AutoSizeModeProperty, value); }
        public bool ShowHeader { get => (bool)GetValue(ShowHeaderProperty); set => SetValue(ShowHeaderProperty, value); }
        public bool ShowFooter { get => (bool)GetValue(ShowFooterProperty); set => SetValue(ShowFooterProperty, value); }
    }

    /// <summary>
    /// A layout that shows its Content and, while open, its PopupView over it. Both are its
    /// Children, so the popup's views find this layout among their parents. Show, ShowRelativeToView
    /// and Dismiss (or IsOpen) open and close it.
    /// </summary>
    [ContentProperty(nameof(Content))]
    public class SfPopupLayout : Layout<View>
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(SfPopupLayout), null,
            propertyChanged: (b, o, n) => ((SfPopupLayout)b).Arrange());
        public static readonly BindableProperty PopupViewProperty = BindableProperty.Create(nameof(PopupView), typeof(PopupView), typeof(SfPopupLayout), null,
            propertyChanged: (b, o, n) => ((SfPopupLayout)b).Arrange());
        public static readonly BindableProperty IsOpenProperty = BindableProperty.Create(nameof(IsOpen), typeof(bool), typeof(SfPopupLayout), false, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((SfPopupLayout)b).OnIsOpenChanged((bool)n));

        public SfPopupLayout()
        {
            PopupView = new PopupView();
        }

        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        public PopupView PopupView { get => (PopupView)GetValue(PopupViewProperty); set => SetValue(PopupViewProperty, value); }
        public bool IsOpen { get => (bool)GetValue(IsOpenProperty); set => SetValue(IsOpenProperty, value); }

        /// <summary>The view the open popup was shown next to (null when centred), and where.</summary>
        public View RelativeView { get; private set; }
        public RelativePosition Position { get; private set; }

        public void Show(bool atTouchPoint = false)
        {
            RelativeView = null;
            IsOpen = true;
        }

        public void ShowRelativeToView(View view, RelativePosition position)
        {
            RelativeView = view;
            Position = position;
            IsOpen = true;
        }

        public void Dismiss()
        {
            IsOpen = false;
        }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            foreach (var child in Children)
            {
                // The popup gets the same bounds as Content, so the RelativeView and Position set
                // by ShowRelativeToView do not place it; the real SfPopupLayout shows the popup
                // beside the given view.
                LayoutChildIntoBoundingRegion(child, new Rectangle(x, y, width, height));
            }
        }

        void OnIsOpenChanged(bool open)
        {
            var popup = PopupView;
            if (popup != null)
            {
                popup.Content = open ? CreatePopupContent(popup.ContentTemplate) : null;
            }
            Arrange();
        }

        static View CreatePopupContent(DataTemplate template)
        {
            var content = template?.CreateContent();
            return content as View ?? (content as ViewCell)?.View;
        }

        void Arrange()
        {
            Children.Clear();
            if (Content != null)
            {
                Children.Add(Content);
            }
            if (IsOpen && PopupView != null)
            {
                Children.Add(PopupView);
            }
        }
    }
}
