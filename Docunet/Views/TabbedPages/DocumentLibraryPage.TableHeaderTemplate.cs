/*
 * Builds in code the view for the document library page's table header: an outer grid whose width
 * follows the item's Level, holding a tappable separator and a header row on top of it. The header
 * row puts a left chevron, shown only when the item has children, in its first column and a bold
 * title and a red "Out of date" badge in its second. Tapping the row runs TableBackCommand from
 * DocumentLibraryGrid's binding context, and other bindings read font scaling and update state
 * from that same context, so DocumentLibraryGrid must be assigned before this method runs.
 */
using Prism.Events;
using Prism.Ioc;
using Prism.Navigation;
using Syncfusion.XForms.Buttons;
using System;
using Dordetro.Core;
using Dordetro.Core.Extensions;
using Xamarin.Forms;
using Docunet.Behaviours;
using Xamarin.Forms.Xaml;

namespace Docunet.Views.TabbedPages
{
    public partial class DocumentLibraryPage : ContentPage, IActiveAware, IDestructible
    {

        #region DataTemplates
        /// <summary>
        /// Creates a new element tree on each call, so every templated item gets its own controls
        /// and gesture recognizers.
        /// </summary>
        private object LoadTableHeaderTemplate()
        {
            Grid informalFolderContentGrid = new Grid();

            // TreeWidthConverter maps the item's Level to a width, and the resource is read when
            // the template loads, so the key must exist in the application resources.
            informalFolderContentGrid.SetBinding(VisualElement.WidthRequestProperty, new Binding
            {
                Converter = (IValueConverter)Application.Current.Resources["TreeWidthConverter"],
                Path = "Level"
            });

            BoxView separator = new BoxView();
            // A dynamic resource keeps the colour live, so a theme change repaints headers that
            // already exist.
            separator.SetDynamicResource(VisualElement.BackgroundColorProperty, "separator");

            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
            // Taps on the separator go to this handler, not to the row's back command.
            tapGestureRecognizer.Tapped += OnContentGroupHeaderSeparatorTapped;
            separator.GestureRecognizers.Add(tapGestureRecognizer);
            // The separator is added before the header grid, so the grid added later draws over it
            // in the same cell.
            informalFolderContentGrid.Children.Add(separator);

            // Column 0 is a fixed 32 units wide for the chevron, and column 1 takes the remaining
            // width for the title and badge.
            Grid grid = new Grid
            {
                ColumnSpacing = 0,
                RowSpacing = 0,
                WidthRequest = 300,
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star)}
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(32) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                }
            };

            // The 1-unit bottom margin leaves a thin strip of the separator visible below the
            // header row.
            grid.SetValue(View.MarginProperty, new Thickness(0, 0, 0, 1));
            grid.SetValue(Xamarin.Forms.Layout.PaddingProperty, new Thickness(0, 0, 0, 0));
            grid.SetDynamicResource(VisualElement.BackgroundColorProperty, "webviewBackground");

            TapGestureRecognizer backTapGestureRecognizer = new TapGestureRecognizer();
            // Setting the source to DocumentLibraryGrid resolves the path against the page's view
            // model instead of the templated item.
            backTapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, new Binding
            {
                Path = "BindingContext.TableBackCommand",
                Source = DocumentLibraryGrid,
            });
            grid.GestureRecognizers.Add(backTapGestureRecognizer);

            Custom.LeftChevron leftChevron = new Custom.LeftChevron
            {
                HeightRequest = 22,
                HorizontalOptions = LayoutOptions.Start
            };
            Grid.SetRow(leftChevron, 0);
            Grid.SetColumn(leftChevron, 0);
            leftChevron.SetBinding(VisualElement.IsVisibleProperty, new Binding
            {
                Path = "HasChildren"
            });

            leftChevron.SetDynamicResource(Custom.LeftChevron.StrokeColorProperty, "activeHighlight");
            leftChevron.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
            leftChevron.SetValue(VisualElement.WidthRequestProperty, 22d);
            grid.Children.Add(leftChevron);

            Label titleLabel = new Label
            {
                FontAttributes = FontAttributes.Bold
            };
            Grid.SetRow(titleLabel, 0);
            Grid.SetColumn(titleLabel, 1);

            // The title size scales with the view model's TextScaleFactor through
            // TitleTextSizeConverter.
            titleLabel.SetBinding(Label.FontSizeProperty,
                new Binding
                {
                    Source = DocumentLibraryGrid,
                    Converter = (IValueConverter)Application.Current.Resources["TitleTextSizeConverter"],
                    Path = "BindingContext.TextScaleFactor"
                });

            titleLabel.SetValue(View.HorizontalOptionsProperty, LayoutOptions.StartAndExpand);
            // Taps on the title pass through to the row, so they still trigger the back command.
            titleLabel.SetValue(VisualElement.InputTransparentProperty, true);

            // The path "." passes the whole item to the converter, and the grid is passed as the
            // parameter.
            titleLabel.SetBinding(Label.TextProperty, new Binding
            {
                Path = ".",
                Converter = (IValueConverter)Application.Current.Resources["TableContentsTitleConverter"],
                ConverterParameter = DocumentLibraryGrid
            });

            titleLabel.SetDynamicResource(Label.TextColorProperty, "activeText");
            titleLabel.SetValue(Label.VerticalTextAlignmentProperty, TextAlignment.Center);

            // ProvideValue is called once here, so the badge keeps this font size and does not
            // follow later size changes.
            CustomNamedSizeExtension badgeFontSize = new CustomNamedSizeExtension { NamedSize = DordetroNamedSize.Small, TargetType = "Label" };

            Frame outOfDateFrame = new Frame
            {
                Margin = new Thickness(5, 2, 5, 2),
                Padding = new Thickness(5, 2, 5, 2),
                BackgroundColor = Color.Red,
                CornerRadius = 9,
                HasShadow = false,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Content = new Label
                {
                    BackgroundColor = Color.Transparent,
                    FontAttributes = Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.Android
                        ? FontAttributes.Bold
                        : FontAttributes.None,
                    HorizontalTextAlignment = TextAlignment.Center,
                    InputTransparent = true,
                    LineBreakMode = LineBreakMode.NoWrap,
                    Text = "Out of date",
                    TextColor = Color.White,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = (double)((IMarkupExtension)badgeFontSize).ProvideValue(null)
                }
            };
            Grid.SetRow(outOfDateFrame, 0);
            Grid.SetColumn(outOfDateFrame, 1);
            // Visibility comes from the current document in the view model's table state rather
            // than from the item, so every header shows or hides the badge together.
            outOfDateFrame.SetBinding(VisualElement.IsVisibleProperty, new Binding
            {
                Source = DocumentLibraryGrid,
                Path = "BindingContext.DocunetWebViewService.CurrentTableState.CurrentDocument.IsUpdateAvailable"
            });

            // The title and badge share column 1: StartAndExpand keeps the title on the left, and
            // the End-aligned badge sits on the right.
            grid.Children.Add(titleLabel);
            grid.Children.Add(outOfDateFrame);

            informalFolderContentGrid.Children.Add(grid);

            return informalFolderContentGrid;
        }
        #endregion
    }
}
