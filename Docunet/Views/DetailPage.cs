/*
 * Builds, in code, the visual tree for one tab header: a grid with a rounded background, a menu
 * grip, a wrapping title and a close button that hosts a popup of tab options. Most visuals are
 * bound to the binding context's IsActive, Title, TextScaleFactor, ShowCloseTab and CloseImage,
 * with converters fetched by FindStaticResource, which checks the page's resources before the
 * application's. Grip and title taps go to page handlers, while the close tap runs CloseTabCommand
 * from DetailContainer's binding context with the tab's own context as parameter. Each element
 * that gets a name is registered in a name scope created for that call.
 */
using System.Xml.Serialization;
using Prism.Events;
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Xaml.Diagnostics;
using Docunet;
using Docunet.Behaviours;
using Docunet.Events;
using Docunet.ViewModels;
using Docunet.Views;
using Docunet.Views.Custom;
using Prism.Behaviors;
using Prism.Mvvm;
using Syncfusion.ListView.XForms;
using WebView;
using Syncfusion.XForms.BadgeView;
using Syncfusion.XForms.EffectsView;
using Syncfusion.XForms.PopupLayout;
using Syncfusion.XForms.ProgressBar;
using Dordetro.Core.Extensions;
using Dordetro.Core.Utilities.Fonts;

namespace Docunet.Views
{
    public partial class DetailPage : ContentPage, IDestructible
    {
        /// <summary>
        /// Returns a new Grid on every call, so each tab gets its own elements, gesture recognizers
        /// and name scope instead of sharing one tree.
        /// </summary>
        private View LoadTabTemplate()
        {
            // A fresh scope per call keeps names such as "TabGrid" from colliding when more than
            // one tab is built, since one scope cannot register the same name twice.
            var nameScope = new NameScope();

            var tabGrid = new Grid
            {
                Margin = new Thickness(0, 0, 2, 0),
                ColumnSpacing = 0,
                RowSpacing = 0,
                VerticalOptions = LayoutOptions.End
            };
            tabGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            tabGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            // Two fixed 8-unit rows followed by an auto row sized by the content: tabTop covers
            // rows 0 and 1, and tabBody starts at row 1 and runs to the bottom.
            tabGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(8) });
            tabGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(8) });
            tabGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            NameScope.SetNameScope(tabGrid, nameScope);
            ((INameScope)nameScope).RegisterName("TabGrid", tabGrid);
            tabGrid.StyleId = "TabGrid";

            // Rounded top of the tab background
            var tabTop = new BoxView
            {
                CornerRadius = new CornerRadius(8),
                HeightRequest = 8
            };
            Grid.SetRow(tabTop, 0);
            Grid.SetRowSpan(tabTop, 2);
            Grid.SetColumn(tabTop, 0);
            Grid.SetColumnSpan(tabTop, 2);
            tabTop.SetBinding(VisualElement.BackgroundColorProperty,
                new Binding("IsActive", converter: (IValueConverter)FindStaticResource("TabBackgroundConverter")));
            tabGrid.Children.Add(tabTop);

            // Because the body overlaps the lower part of tabTop with square corners and the same
            // converted color, only the top corners of the tab appear rounded.
            var tabBody = new BoxView();
            Grid.SetRow(tabBody, 1);
            Grid.SetRowSpan(tabBody, 2);
            Grid.SetColumn(tabBody, 0);
            Grid.SetColumnSpan(tabBody, 2);
            tabBody.SetBinding(VisualElement.BackgroundColorProperty,
                new Binding("IsActive", converter: (IValueConverter)FindStaticResource("TabBackgroundConverter")));
            tabGrid.Children.Add(tabBody);

            // Menu grip
            var menuStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 24
            };
            Grid.SetRow(menuStack, 0);
            Grid.SetRowSpan(menuStack, 3);
            Grid.SetColumn(menuStack, 0);
            // The grip is both hidden and disabled when IsActive is false, so inactive tabs show
            // no menu and cannot receive its tap.
            menuStack.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsActive"));
            menuStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsActive"));
            var menuTap = new TapGestureRecognizer();
            menuTap.Tapped += TabMenuTap_Tapped;
            menuStack.GestureRecognizers.Add(menuTap);

            // On UWP the grip gets a 16-unit bottom margin, other platforms none.
            var menuGrip = new Label
            {
                Margin = Device.RuntimePlatform == Device.UWP ? new Thickness(0, 4, 0, 16) : new Thickness(0),
                FontFamily = FontUtils.FontAwesome,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = "\uF142",
                TextColor = Color.Gray,
                VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                WidthRequest = 24
            };
            // The size is resolved once here from the extension, not bound, so it does not follow
            // TextScaleFactor the way the title label's size does.
            menuGrip.FontSize = (double)new CustomNamedSizeExtension
            {
                NamedSize = DordetroNamedSize.Icon,
                TargetType = "Label"
            }.ProvideValue(null);
            ((INameScope)nameScope).RegisterName("menuGrip", menuGrip);
            menuGrip.StyleId = "menuGrip";
            menuStack.Children.Add(menuGrip);
            tabGrid.Children.Add(menuStack);

            // Title and close button
            var titleStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Fill,
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Fill
            };
            Grid.SetRow(titleStack, 0);
            Grid.SetRowSpan(titleStack, 3);
            Grid.SetColumn(titleStack, 1);
            var titleTap = new TapGestureRecognizer();
            // The title label below is InputTransparent, so taps on the text fall through to this
            // recognizer on the stack.
            titleTap.Tapped += TapGestureRecognizer_Tapped;
            titleStack.GestureRecognizers.Add(titleTap);

            var tabTitleLabel = new Label
            {
                Margin = Device.RuntimePlatform == Device.UWP ? new Thickness(2, 4, 4, 16) : new Thickness(2, 4, 4, 4),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                InputTransparent = true,
                LineBreakMode = LineBreakMode.WordWrap,
                MaxLines = 2,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.Center
            };
            tabTitleLabel.SetBinding(Label.FontAttributesProperty,
                new Binding("IsActive", converter: (IValueConverter)FindStaticResource("TabFontBoldConverter")));
            // The title size is derived from TextScaleFactor through the converter, so the title
            // follows scale changes on the bound item.
            tabTitleLabel.SetBinding(Label.FontSizeProperty,
                new Binding("TextScaleFactor", converter: (IValueConverter)FindStaticResource("TabTitleTextConverter")));
            tabTitleLabel.SetBinding(Label.TextProperty, new Binding("Title"));
            tabTitleLabel.SetBinding(Label.TextColorProperty,
                new Binding("IsActive", converter: (IValueConverter)FindStaticResource("TabTextConverter")));
            ((INameScope)nameScope).RegisterName("TabTitleLabel", tabTitleLabel);
            tabTitleLabel.StyleId = "TabTitleLabel";
            titleStack.Children.Add(tabTitleLabel);

            var closeTabEffects = new SfEffectsView
            {
                Margin = new Thickness(0, 0, 4, 0),
                AutoResetEffect = AutoResetEffects.None,
                FadeOutRipple = true,
                IsClippedToBounds = false,
                LongPressEffects = SfEffects.Highlight,
                MinimumWidthRequest = 28
            };
            // The close area is visible only on the active tab, and the inner closeGrid is further
            // bound to ShowCloseTab, so the button shows only when both are true.
            closeTabEffects.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsActive"));
            // Long presses get a separate handler, and LongPressEffects gives them a highlight,
            // while AutoResetEffect None leaves the effect to be reset elsewhere.
            closeTabEffects.LongPressed += CloseTabEffects_LongPressed;
            var closeTap = new TapGestureRecognizer();
            // The tab's binding context is the tab item, so the command is taken from
            // DetailContainer's binding context, and the parameter "." passes the tab item itself
            // to the command.
            closeTap.SetBinding(TapGestureRecognizer.CommandProperty,
                new Binding("BindingContext.CloseTabCommand", source: DetailContainer));
            closeTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            closeTabEffects.GestureRecognizers.Add(closeTap);
            ((INameScope)nameScope).RegisterName("closeTabEffects", closeTabEffects);
            closeTabEffects.StyleId = "closeTabEffects";

            var closeGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill
            };
            // A 28 by 52 cell gives a touch area much larger than the 20 by 20 close image it
            // holds.
            closeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(28) });
            closeGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(52) });
            closeGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowCloseTab"));

            var popupLayout = new SfPopupLayout
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill
            };
            Grid.SetRow(popupLayout, 0);
            ((INameScope)nameScope).RegisterName("popupLayout", popupLayout);
            popupLayout.StyleId = "popupLayout";

            var popupView = new PopupView
            {
                AnimationMode = AnimationMode.SlideOnTop,
                AutoSizeMode = AutoSizeMode.Both,
                ShowFooter = false,
                ShowHeader = false
            };
            // A dynamic resource keeps the popup background in step if "webviewBackground" is
            // replaced at run time.
            popupView.SetDynamicResource(VisualElement.BackgroundColorProperty, "webviewBackground");
            // The popup content is created by CreateTabOptions each time the template is realised,
            // not built here.
            popupView.ContentTemplate = new DataTemplate(CreateTabOptions);
            popupLayout.PopupView = popupView;

            var closeStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            var closeImage = new Image
            {
                Margin = Device.RuntimePlatform == Device.UWP ? new Thickness(4, 10, 0, 16) : new Thickness(4, 18, 0, 0),
                Aspect = Aspect.AspectFit,
                BackgroundColor = Color.Transparent,
                HeightRequest = 20,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 20
            };
            closeImage.SetBinding(Image.SourceProperty, new Binding("CloseImage"));
            ((INameScope)nameScope).RegisterName("closeImage", closeImage);
            closeImage.StyleId = "closeImage";
            closeStack.Children.Add(closeImage);
            // The close image is the popup layout's content, so the options popup is anchored over
            // the close button.
            popupLayout.Content = closeStack;

            closeGrid.Children.Add(popupLayout);
            closeTabEffects.Content = closeGrid;
            titleStack.Children.Add(closeTabEffects);
            tabGrid.Children.Add(titleStack);

            return tabGrid;
        }

        /// <summary>
        /// Looks up a key in the page's own Resources first, then in the application's; if neither
        /// has it, the application dictionary's indexer throws rather than returning null.
        /// </summary>
        private object FindStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out object value))
                return value;
            return Application.Current.Resources[key];
        }
    }
}
