/*
 * Builds, in code, the visual tree for one content-section row: a StackLayout holding a tappable
 * row grid and a thin bottom line. LoadDataTemplate first finds the enclosing
 * "DocumentLibraryGrid" through parentValues. It then binds every tap and press command to a path
 * under that grid's BindingContext, and passes the row's own BindingContext as the command
 * parameter. The row's visuals bind to the item properties Active, TableTitle, TextScaleFactor and
 * HasChildren. parentValues must be assigned before LoadDataTemplate runs.
 */
using Docunet.Behaviours;
using Docunet.Views.Custom;
using Prism.Behaviors;
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Docunet.Views.TabbedPages
{
    public partial class DocumentLibraryPage : ContentPage, IActiveAware, IDestructible
    {
        private sealed partial class ContentSectionTemplateLoader
        {
            /// <summary>
            /// Parent elements searched in order for both the grid and resources; both loops use it
            /// without a null check.
            /// </summary>
            internal object[] parentValues;

            internal object LoadDataTemplate()
            {
                // Resolved once and used as the explicit binding source, so command paths start at
                // this grid's BindingContext rather than the row item's.
                var documentLibraryGrid = FindDocumentLibraryGrid();

                var root = new StackLayout();
                // Each call gets a fresh name scope, so the names registered below stay unique per
                // row instance even though every row uses the same names.
                INameScope nameScope = new NameScope();
                NameScope.SetNameScope(root, nameScope);
                root.Spacing = 0.0;

                var rowGrid = new Grid();
                // The row grid, separator and background each carry their own tap recognizer bound
                // to DisplayContentSections.
                rowGrid.GestureRecognizers.Add(CreateTap(documentLibraryGrid, "BindingContext.DisplayContentSections"));

                var separator = new BoxView();
                separator.SetDynamicResource(VisualElement.BackgroundColorProperty, "separator");
                separator.GestureRecognizers.Add(CreateTap(documentLibraryGrid, "BindingContext.DisplayContentSections"));
                // Added before contentTemplateGrid, so the separator sits underneath it in
                // z-order.
                rowGrid.Children.Add(separator);

                var contentTemplateGrid = new Grid
                {
                    ColumnSpacing = 0.0,
                    RowSpacing = 0.0,
                    StyleId = "ContentTemplateGrid"
                };
                nameScope.RegisterName("ContentTemplateGrid", contentTemplateGrid);
                contentTemplateGrid.SetDynamicResource(VisualElement.BackgroundColorProperty, "webviewBackground");
                contentTemplateGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                contentTemplateGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                // Column 0 takes the remaining width for the title; column 1 is fixed at 48 units
                // for the chevron.
                contentTemplateGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(48) });

                var activeBox = new BoxView { StyleId = "ActiveBox" };
                nameScope.RegisterName("ActiveBox", activeBox);
                Grid.SetRow(activeBox, 0);
                Grid.SetColumn(activeBox, 0);
                // Spanning both columns makes the highlight cover the whole row, chevron included,
                // whenever the item's Active is true.
                Grid.SetColumnSpan(activeBox, 2);
                activeBox.SetDynamicResource(VisualElement.BackgroundColorProperty, "listItemHighlighted");
                activeBox.SetBinding(VisualElement.IsVisibleProperty, new Binding("Active"));
                contentTemplateGrid.Children.Add(activeBox);

                // Covers only column 0, so touches on the chevron column do not reach these
                // commands.
                var tableContentBackground = new HoldableBoxView { StyleId = "TableContentBackground" };
                nameScope.RegisterName("TableContentBackground", tableContentBackground);
                Grid.SetRow(tableContentBackground, 0);
                Grid.SetColumn(tableContentBackground, 0);
                tableContentBackground.GestureRecognizers.Add(CreateTap(documentLibraryGrid, "BindingContext.DisplayContentSections"));
                // Long press and short press map to separate commands via the view's "LongPress"
                // and "ShortPress" events, in addition to the plain tap.
                tableContentBackground.Behaviors.Add(CreateEventToCommand(documentLibraryGrid, "BindingContext.HoldToDisplayContentSections", "LongPress"));
                tableContentBackground.Behaviors.Add(CreateEventToCommand(documentLibraryGrid, "BindingContext.ShortPressContentSections", "ShortPress"));
                contentTemplateGrid.Children.Add(tableContentBackground);

                // InputTransparent lets touches on the text fall through to TableContentBackground
                // beneath it.
                var titleLabel = new Label
                {
                    Margin = new Thickness(5.0, 5.0, 5.0, 5.0),
                    InputTransparent = true,
                    LineBreakMode = LineBreakMode.WordWrap,
                    VerticalTextAlignment = TextAlignment.Center
                };
                Grid.SetRow(titleLabel, 0);
                Grid.SetColumn(titleLabel, 0);
                // Font size comes from the item's TextScaleFactor through a converter found by
                // FindResource.
                titleLabel.SetBinding(Label.FontSizeProperty, new Binding("TextScaleFactor", converter: (IValueConverter)FindResource("TitleTextSizeConverter")));
                titleLabel.SetBinding(Label.TextProperty, new Binding("TableTitle"));
                titleLabel.SetDynamicResource(Label.TextColorProperty, "activeText");
                contentTemplateGrid.Children.Add(titleLabel);

                var chevronGrid = new Grid
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                Grid.SetRow(chevronGrid, 0);
                Grid.SetColumn(chevronGrid, 1);
                // Shown only when the item has children; its tap invokes
                // DisplayOnlyContentSections instead of DisplayContentSections.
                chevronGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasChildren"));
                chevronGrid.GestureRecognizers.Add(CreateTap(documentLibraryGrid, "BindingContext.DisplayOnlyContentSections"));

                // On UWP the chevron gets a 16-unit right margin; other platforms get none.
                var chevron = new RightChevron
                {
                    Margin = Device.RuntimePlatform == Device.UWP ? new Thickness(0, 0, 16, 0) : new Thickness(0),
                    HeightRequest = 22.0,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 22.0
                };
                chevron.SetDynamicResource(RightChevron.StrokeColorProperty, "activeHighlight");
                chevronGrid.Children.Add(chevron);
                contentTemplateGrid.Children.Add(chevronGrid);

                rowGrid.Children.Add(contentTemplateGrid);
                root.Children.Add(rowGrid);

                // A 1-unit line at half opacity, drawn below the row grid inside the StackLayout
                // with zero spacing.
                var bottomLine = new BoxView
                {
                    HeightRequest = 1.0,
                    HorizontalOptions = LayoutOptions.Fill,
                    Opacity = 0.5,
                    VerticalOptions = LayoutOptions.End
                };
                bottomLine.SetDynamicResource(VisualElement.BackgroundColorProperty, "activeText");
                root.Children.Add(bottomLine);

                return root;
            }

            private object FindDocumentLibraryGrid()
            {
                // The first element whose name lookup finds the grid wins; non-Element entries are
                // skipped, and the result is null if none match.
                foreach (var value in parentValues)
                {
                    if (value is Element element)
                    {
                        var grid = element.FindByName<object>("DocumentLibraryGrid");
                        if (grid != null)
                            return grid;
                    }
                }
                return null;
            }

            private object FindResource(string key)
            {
                foreach (var value in parentValues)
                {
                    // A parent's local resource dictionary takes precedence, checked in
                    // parentValues order.
                    if (value is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var resource))
                        return resource;
                }
                // Fallback to application resources; this indexer throws when the key is absent.
                return Application.Current.Resources[key];
            }

            private static TapGestureRecognizer CreateTap(object source, string commandPath)
            {
                var tap = new TapGestureRecognizer();
                tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(commandPath, source: source));
                // "." binds the parameter to the recognizer's inherited BindingContext, which is
                // the row's data item.
                tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                return tap;
            }

            private static EventToCommandBehavior CreateEventToCommand(object source, string commandPath, string eventName)
            {
                var behavior = new EventToCommandBehavior();
                behavior.SetBinding(EventToCommandBehavior.CommandProperty, new Binding(commandPath, source: source));
                // The parameter is bound the same way as in CreateTap, so handlers receive the row
                // item regardless of which event fired.
                behavior.SetBinding(EventToCommandBehavior.CommandParameterProperty, new Binding("."));
                behavior.EventName = eventName;
                return behavior;
            }
        }
    }
}
