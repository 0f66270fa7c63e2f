/*
 * Builds in code the view for one document row of the library list. The view is a six-row,
 * four-column Grid holding: a status strip, a favourite icon, title and detail text, tag badges,
 * an out-of-date badge, a transparent press target and a chevron. Item values are bound through
 * the row grid's own BindingContext. Every command is bound through DocumentLibraryGrid's
 * BindingContext and receives the row's item as its parameter. Converters are looked up by key
 * with FindConverter, and fixed font sizes come from GetNamedFontSize, which asks a markup
 * extension for its value.
 */
using Docunet.Behaviours;
using Docunet.ViewModels.TabbedPages;
using Docunet.Views.Custom;
using Prism.Behaviors;
using Prism.Navigation;
using Syncfusion.ListView.XForms;
using System;
using Dordetro.Core.Extensions;
using Dordetro.Core.Utilities.Fonts;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Docunet.Views.TabbedPages
{
    public partial class DocumentLibraryPage : ContentPage, IActiveAware, IDestructible
    {
        /// <summary>
        /// Each call builds a new, separate control tree, so no view or gesture recognizer is
        /// shared between rows; the caller gets it typed as object.
        /// </summary>
        private object LoadDocumentTemplate()
        {
            var documentTemplateGrid = new Grid
            {
                StyleId = "DocumentTemplateGridUWP",
                Margin = new Thickness(0, 0, 0, 1),
                ColumnSpacing = 0,
                HorizontalOptions = LayoutOptions.Fill,
                RowSpacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // Paths without an explicit source, such as "Active" and "Level", resolve against the
            // BindingContext the grid receives from the list, which is the document item; the
            // width follows Level through the converter registered as TreeWidthConverter.
            documentTemplateGrid.SetBinding(VisualElement.BackgroundColorProperty, new Binding("Active", converter: FindConverter("DocumentItemBackgroundConverter")));
            documentTemplateGrid.SetBinding(VisualElement.WidthRequestProperty, new Binding("Level", converter: FindConverter("TreeWidthConverter")));

            // Row layout: 0 title, 1 a fixed 4-unit gap, 2 detail text, 3 tags, 4 out-of-date
            // badge, 5 a fixed 8-unit bottom gap; children that span 6 rows cover the full height.
            documentTemplateGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            documentTemplateGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(4) });
            documentTemplateGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            documentTemplateGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            documentTemplateGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            documentTemplateGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(8) });

            // Column layout: 0 a 10-wide status strip, 1 a 32-wide favourite icon, 2 the title
            // column, 3 a 50-wide chevron column.
            documentTemplateGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10) });
            documentTemplateGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(32) });
            var titleColumn = new ColumnDefinition();
            // The title column width comes from Level through the same converter as the row width,
            // with the string "92" as parameter; the three fixed columns add up to 10 + 32 + 50 =
            // 92.
            titleColumn.SetBinding(ColumnDefinition.WidthProperty, new Binding("Level", converter: FindConverter("TreeWidthConverter"), converterParameter: "92"));
            documentTemplateGrid.ColumnDefinitions.Add(titleColumn);
            documentTemplateGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });

            // Marker shown while the document has changed
            var changedMarker = new BoxView
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.FillAndExpand,
                WidthRequest = 5
            };
            Grid.SetRow(changedMarker, 0);
            // Spanning all six rows makes the strip run the whole height of the row, gap rows
            // included.
            Grid.SetRowSpan(changedMarker, 6);
            Grid.SetColumn(changedMarker, 0);
            changedMarker.SetDynamicResource(VisualElement.BackgroundColorProperty, "activeHighlight");
            // Bound through the grid as source, so the marker follows whatever item the grid
            // currently holds.
            changedMarker.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.Changed", source: documentTemplateGrid));
            documentTemplateGrid.Children.Add(changedMarker);

            var unchangedMarker = new BoxView
            {
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.FillAndExpand,
                WidthRequest = 5
            };
            Grid.SetRow(unchangedMarker, 0);
            Grid.SetRowSpan(unchangedMarker, 6);
            Grid.SetColumn(unchangedMarker, 0);
            unchangedMarker.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.Changed", converter: FindConverter("InverseBooleanConverter"), source: documentTemplateGrid));
            documentTemplateGrid.Children.Add(unchangedMarker);

            // Shares column 0 with the changed markers but is aligned to the end, so in the
            // 10-wide column the two 5-wide strips sit side by side instead of on top of each
            // other.
            var readAndSignMarker = new BoxView
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.FillAndExpand,
                WidthRequest = 5
            };
            Grid.SetRow(readAndSignMarker, 0);
            Grid.SetRowSpan(readAndSignMarker, 6);
            Grid.SetColumn(readAndSignMarker, 0);
            readAndSignMarker.SetBinding(VisualElement.BackgroundColorProperty, new Binding("BindingContext.ReadAndSignColour", source: documentTemplateGrid));
            readAndSignMarker.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.ReadAndSignVisibility", source: documentTemplateGrid));
            documentTemplateGrid.Children.Add(readAndSignMarker);

            // Uses the FontAwesome family, so the text produced from Favourite by
            // TableFavouriteConverter is drawn as an icon glyph.
            var favouriteLabel = new Label
            {
                FontFamily = FontUtils.FontAwesome,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = GetNamedFontSize(DordetroNamedSize.Subtitle)
            };
            Grid.SetRow(favouriteLabel, 0);
            Grid.SetRowSpan(favouriteLabel, 6);
            Grid.SetColumn(favouriteLabel, 1);
            favouriteLabel.SetBinding(Label.TextProperty, new Binding("BindingContext.Favourite", converter: FindConverter("TableFavouriteConverter"), source: documentTemplateGrid));
            favouriteLabel.SetDynamicResource(Label.TextColorProperty, "activeHighlight");
            var favouriteTap = new TapGestureRecognizer();
            // The command is taken from the page-level context of DocumentLibraryGrid, not from
            // the item, because the toggle is handled by the page's view model.
            favouriteTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.HandleToggleFavoriteCommand", source: DocumentLibraryGrid));
            // "." with no source binds the parameter to the recognizer's inherited BindingContext,
            // the document item itself, so the command learns which row was tapped.
            favouriteTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            favouriteLabel.GestureRecognizers.Add(favouriteTap);
            documentTemplateGrid.Children.Add(favouriteLabel);

            // InputTransparent keeps the label from taking input, so presses in its area are
            // handled by the holdable box added later over the same cells.
            var tableTitleLabel = new Label
            {
                StyleId = "TableTitleLabel",
                Margin = new Thickness(0, 8, 0, 0),
                FontAttributes = FontAttributes.Bold,
                InputTransparent = true,
                LineBreakMode = LineBreakMode.WordWrap
            };
            Grid.SetRow(tableTitleLabel, 0);
            Grid.SetColumn(tableTitleLabel, 2);
            // The same handler runs when the label gets a new item and when its measure is
            // invalidated, so whatever it computes is refreshed both for a reused row and after a
            // size change.
            tableTitleLabel.BindingContextChanged += OnTableTitleMeasureInvalidated;
            // TextScaleFactor is read from the inherited item context and turned into a size by
            // TitleTextSizeConverter.
            tableTitleLabel.SetBinding(Label.FontSizeProperty, new Binding("TextScaleFactor", converter: FindConverter("TitleTextSizeConverter")));
            tableTitleLabel.MeasureInvalidated += OnTableTitleMeasureInvalidated;
            tableTitleLabel.SetBinding(Label.TextProperty, new Binding("BindingContext.TableTitle", source: documentTemplateGrid));
            tableTitleLabel.SetDynamicResource(Label.TextColorProperty, "activeText");
            documentTemplateGrid.Children.Add(tableTitleLabel);

            // Horizontal stack in row 2 of the title column holding the detail text.
            var detailLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(detailLayout, 2);
            Grid.SetColumn(detailLayout, 2);
            var detailLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                InputTransparent = true,
                LineBreakMode = LineBreakMode.WordWrap,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            Grid.SetColumn(detailLabel, 0);
            detailLabel.SetBinding(Label.FontSizeProperty, new Binding("TextScaleFactor", converter: FindConverter("SubTitleTextSizeConverter")));
            detailLabel.SetBinding(Label.TextProperty, new Binding("BindingContext.TableDetail", source: documentTemplateGrid));
            detailLabel.SetDynamicResource(Label.TextColorProperty, "inactiveText");
            detailLayout.Children.Add(detailLabel);
            documentTemplateGrid.Children.Add(detailLayout);

            // Horizontal, non-scrollbar tag strip with a fixed 26-unit height in row 3; multiple
            // selection is enabled and InputTransparent is off, so it can take touches.
            var tagsList = new SfListView
            {
                StyleId = "Tags_List",
                Margin = new Thickness(2),
                AutoFitMode = Syncfusion.ListView.XForms.AutoFitMode.DynamicHeight,
                BackgroundColor = Color.Transparent,
                HeightRequest = 26,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                InputTransparent = false,
                IsScrollBarVisible = false,
                IsScrollingEnabled = true,
                ItemSpacing = new Thickness(2, 1, 0, 0),
                Orientation = Syncfusion.ListView.XForms.Orientation.Horizontal,
                SelectionMode = Syncfusion.ListView.XForms.SelectionMode.Multiple
            };
            Grid.SetRow(tagsList, 3);
            Grid.SetColumn(tagsList, 2);
            // Both bindings resolve on the item: the strip is shown only when HasTags is true, and
            // its items come from TagList.
            tagsList.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasTags"));
            tagsList.SetBinding(SfListView.ItemsSourceProperty, new Binding("TagList"));
            // Each tag's size is supplied per item by Tags_List_QueryItemSize.
            tagsList.QueryItemSize += Tags_List_QueryItemSize;
            // Badge views come from CreateTagBadgeTemplate, which is given this row's grid.
            tagsList.ItemTemplate = CreateTagBadgeTemplate(documentTemplateGrid);
            documentTemplateGrid.Children.Add(tagsList);

            // Rounded badge with corner radius 9 in row 4, aligned to the end of the title column,
            // shown only while IsUpdateAvailable is true.
            var outOfDateFrame = new Frame
            {
                Margin = new Thickness(5, 0, 5, 0),
                Padding = new Thickness(5, 2, 5, 2),
                CornerRadius = 9f,
                HasShadow = false,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(outOfDateFrame, 4);
            Grid.SetColumn(outOfDateFrame, 2);
            outOfDateFrame.SetDynamicResource(VisualElement.BackgroundColorProperty, "activeRedHighlight");
            outOfDateFrame.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.IsUpdateAvailable", source: documentTemplateGrid));
            // Bold only when running on iOS or Android; on every other platform the label uses
            // regular weight.
            var outOfDateLabel = new Label
            {
                BackgroundColor = Color.Transparent,
                FontAttributes = (Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.Android) ? FontAttributes.Bold : FontAttributes.None,
                HorizontalOptions = LayoutOptions.Center,
                InputTransparent = true,
                LineBreakMode = LineBreakMode.NoWrap,
                Text = "Out of date",
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = GetNamedFontSize(DordetroNamedSize.Large)
            };
            outOfDateFrame.Content = outOfDateLabel;
            documentTemplateGrid.Children.Add(outOfDateFrame);

            // Transparent press target over rows 0 to 2 of the title and chevron columns; it is
            // added after the title and detail, so it lies above them and takes their presses.
            var holdableBox = new HoldableBoxView
            {
                BackgroundColor = Color.Transparent
            };
            Grid.SetRow(holdableBox, 0);
            Grid.SetRowSpan(holdableBox, 3);
            Grid.SetColumn(holdableBox, 2);
            Grid.SetColumnSpan(holdableBox, 2);
            // A plain tap sends the item to DisplayDocumentSections on the page context.
            var sectionsTap = new TapGestureRecognizer();
            sectionsTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.DisplayDocumentSections", source: DocumentLibraryGrid));
            sectionsTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            holdableBox.GestureRecognizers.Add(sectionsTap);
            // Prism's EventToCommandBehavior subscribes to the event named by EventName on the
            // view it is attached to, so "LongPress" and "ShortPress" must match events raised by
            // HoldableBoxView; each forwards the item to its own page command.
            var longPressBehavior = new EventToCommandBehavior { EventName = "LongPress" };
            longPressBehavior.SetBinding(EventToCommandBehavior.CommandProperty, new Binding("BindingContext.HoldToDisplayDocumentSections", source: DocumentLibraryGrid));
            longPressBehavior.SetBinding(EventToCommandBehavior.CommandParameterProperty, new Binding("."));
            holdableBox.Behaviors.Add(longPressBehavior);
            var shortPressBehavior = new EventToCommandBehavior { EventName = "ShortPress" };
            shortPressBehavior.SetBinding(EventToCommandBehavior.CommandProperty, new Binding("BindingContext.ShortPressDocumentSections", source: DocumentLibraryGrid));
            shortPressBehavior.SetBinding(EventToCommandBehavior.CommandParameterProperty, new Binding("."));
            holdableBox.Behaviors.Add(shortPressBehavior);
            documentTemplateGrid.Children.Add(holdableBox);

            // Star, auto, star rows and columns centre the auto-sized chevron in the middle cell;
            // the grid spans rows 0 to 4 of column 3, leaving the bottom gap row out.
            var chevronGrid = new Grid
            {
                Margin = new Thickness(0, 0, 16, 0),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Fill
            };
            Grid.SetRow(chevronGrid, 0);
            Grid.SetRowSpan(chevronGrid, 5);
            Grid.SetColumn(chevronGrid, 3);
            chevronGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            chevronGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            chevronGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            chevronGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            chevronGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            chevronGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            var chevron = new RightChevron
            {
                HeightRequest = 22,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 22
            };
            Grid.SetRow(chevron, 1);
            Grid.SetColumn(chevron, 1);
            chevron.SetDynamicResource(RightChevron.StrokeColorProperty, "activeHighlight");
            var chevronTap = new TapGestureRecognizer();
            // The chevron is added after the holdable box, so within their shared cells it lies on
            // top and its own tap sends the item to DisplayOnlyDocumentSections instead.
            chevronTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.DisplayOnlyDocumentSections", source: DocumentLibraryGrid));
            chevronTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            chevron.GestureRecognizers.Add(chevronTap);
            chevronGrid.Children.Add(chevron);
            documentTemplateGrid.Children.Add(chevronGrid);

            return documentTemplateGrid;
        }

        /// <summary>
        /// Resolves a named size to a number once, when the view is built, so later changes to the
        /// named size do not reach a row that already exists.
        /// </summary>
        private static double GetNamedFontSize(DordetroNamedSize namedSize)
        {
            IMarkupExtension extension = new CustomNamedSizeExtension { NamedSize = namedSize, TargetType = "Label" };
            // ProvideValue is called with no service provider, and the cast requires it to return
            // a boxed double; any other result throws an InvalidCastException.
            return (double)extension.ProvideValue(null);
        }

    }
}
