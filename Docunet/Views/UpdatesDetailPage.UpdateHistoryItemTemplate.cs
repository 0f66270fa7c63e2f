/*
 * Builds, in code, the row view for each entry of an update history list: a ViewCell whose content
 * is a phone grid on phones and a wider tablet grid on every other idiom. LoadDataTemplate creates
 * both grids and binds their labels to the same item properties (TableTitle, Action, TableDetail,
 * UpdateReason, LastInstalled). It then registers both grids by name in a NameScope on the cell.
 * Font sizes come from GetNamedFontSize. The phone action converter is found by FindResource,
 * which searches parentValues and then the application resources, so parentValues must be filled
 * before LoadDataTemplate runs.
 */
using Prism.Navigation;

using Dordetro.Core.Extensions;

using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Docunet.Views
{
    public partial class UpdatesDetailPage : ContentPage, IDestructible
    {
        private sealed partial class UpdateHistoryItemTemplateLoader
        {
            /// <summary>
            /// Ancestor objects that FindResource searches in order, and the first VisualElement
            /// holding the key wins. It must be non-null before LoadDataTemplate is called, because
            /// the foreach over it would otherwise throw a NullReferenceException.
            /// </summary>
            internal object[] parentValues;
            /// <summary>
            /// Each call returns a fresh ViewCell with its own view tree, so no view instance is
            /// shared between rows.
            /// </summary>
            internal object LoadDataTemplate()
            {
                // Tablet layout
                var tabletSeparator = new BoxView();
                // A dynamic resource, so the color follows later changes to the resource key
                // instead of being read once at creation.
                tabletSeparator.SetDynamicResource(VisualElement.BackgroundColorProperty, "separator");

                // The row shares one grid cell with the separator beneath it. The 1-unit bottom
                // margin leaves a 1-unit strip of the separator's color visible under each row,
                // acting as a divider line.
                var tabletRow = new Grid
                {
                    Margin = new Thickness(0.0, 0.0, 0.0, 1.0),
                    Padding = new Thickness(5.0, 5.0, 5.0, 5.0)
                };
                tabletRow.SetDynamicResource(VisualElement.BackgroundColorProperty, "webviewBackground");
                tabletRow.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                tabletRow.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // Star widths 2:1:2:1 split the width into sixths: title and reason get 2/6 each,
                // action and install date 1/6 each. For example, 600 units left after padding and
                // spacing become 200, 100, 200, 100.
                tabletRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                tabletRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                tabletRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                tabletRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var tabletTitleLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HorizontalTextAlignment = TextAlignment.Start,
                    LineBreakMode = LineBreakMode.WordWrap,
                    VerticalTextAlignment = TextAlignment.Start
                };
                Grid.SetRow(tabletTitleLabel, 0);
                Grid.SetColumn(tabletTitleLabel, 0);
                // Binding paths resolve against the cell's BindingContext, which is the list item
                // shown in this row.
                tabletTitleLabel.SetBinding(Label.TextProperty, new Binding("TableTitle"));
                tabletTitleLabel.SetDynamicResource(Label.TextColorProperty, "activeText");
                // The size is computed once when the label is created and is not tied to a
                // resource, so it does not follow later changes.
                tabletTitleLabel.FontSize = GetNamedFontSize(DordetroNamedSize.Normal);
                tabletRow.Children.Add(tabletTitleLabel);

                var tabletActionLabel = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Start,
                    LineBreakMode = LineBreakMode.WordWrap,
                    VerticalTextAlignment = TextAlignment.Start
                };
                Grid.SetRow(tabletActionLabel, 0);
                Grid.SetColumn(tabletActionLabel, 1);
                tabletActionLabel.SetBinding(Label.TextProperty, new Binding("Action"));
                tabletActionLabel.SetDynamicResource(Label.TextColorProperty, "activeText");
                tabletActionLabel.FontSize = GetNamedFontSize(DordetroNamedSize.Normal);
                tabletRow.Children.Add(tabletActionLabel);

                var tabletDetailLabel = new Label
                {
                    LineBreakMode = LineBreakMode.WordWrap,
                    VerticalTextAlignment = TextAlignment.Start
                };
                // Row 1, column 0 puts the detail under the title, limited to the title's 2*
                // column.
                Grid.SetRow(tabletDetailLabel, 1);
                Grid.SetColumn(tabletDetailLabel, 0);
                tabletDetailLabel.SetBinding(Label.TextProperty, new Binding("TableDetail"));
                tabletDetailLabel.SetDynamicResource(Label.TextColorProperty, "inactiveText");
                tabletDetailLabel.FontSize = GetNamedFontSize(DordetroNamedSize.Small);
                tabletRow.Children.Add(tabletDetailLabel);

                var tabletReasonLabel = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Start,
                    LineBreakMode = LineBreakMode.WordWrap,
                    VerticalTextAlignment = TextAlignment.Start
                };
                Grid.SetRow(tabletReasonLabel, 0);
                Grid.SetColumn(tabletReasonLabel, 2);
                tabletReasonLabel.SetBinding(Label.TextProperty, new Binding("UpdateReason"));
                tabletReasonLabel.SetDynamicResource(Label.TextColorProperty, "activeText");
                tabletReasonLabel.FontSize = GetNamedFontSize(DordetroNamedSize.Normal);
                tabletRow.Children.Add(tabletReasonLabel);

                var tabletInstalledLabel = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Center,
                    LineBreakMode = LineBreakMode.WordWrap,
                    VerticalTextAlignment = TextAlignment.Start
                };
                Grid.SetRow(tabletInstalledLabel, 0);
                Grid.SetColumn(tabletInstalledLabel, 3);
                // Shows the full month name, day, four-digit year and 24-hour time. The phone
                // layout uses a shorter numeric form.
                tabletInstalledLabel.SetBinding(Label.TextProperty, new Binding("LastInstalled", stringFormat: "{0:MMMM d, yyyy HH:mm}"));
                tabletInstalledLabel.SetDynamicResource(Label.TextColorProperty, "activeText");
                tabletInstalledLabel.FontSize = GetNamedFontSize(DordetroNamedSize.Normal);
                tabletRow.Children.Add(tabletInstalledLabel);

                var tabletGrid = new Grid();
                // The separator is added first so that the row, added second, is drawn on top of
                // it.
                tabletGrid.Children.Add(tabletSeparator);
                tabletGrid.Children.Add(tabletRow);

                // Phone layout
                var phoneSeparator = new BoxView();
                // The phone separator takes its color from this resource key.
                phoneSeparator.SetDynamicResource(VisualElement.BackgroundColorProperty, "seperator");

                var phoneRow = new Grid
                {
                    Margin = new Thickness(0.0, 0.0, 0.0, 1.0),
                    Padding = new Thickness(8.0, 5.0, 8.0, 5.0),
                    ColumnSpacing = 0.0,
                    RowSpacing = 0.0
                };
                phoneRow.SetDynamicResource(VisualElement.BackgroundColorProperty, "webviewBackground");
                // The star column takes the remaining width and the Auto column only what the
                // install stack needs, so long details and reasons wrap in the first column.
                phoneRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                phoneRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                phoneRow.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                phoneRow.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                var phoneTitleLabel = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HorizontalTextAlignment = TextAlignment.Start,
                    LineBreakMode = LineBreakMode.WordWrap
                };
                Grid.SetRow(phoneTitleLabel, 0);
                Grid.SetColumn(phoneTitleLabel, 0);
                // Spanning both columns gives the title the full width above the detail and
                // install stacks.
                Grid.SetColumnSpan(phoneTitleLabel, 2);
                phoneTitleLabel.SetBinding(Label.TextProperty, new Binding("TableTitle"));
                phoneTitleLabel.SetDynamicResource(Label.TextColorProperty, "activeText");
                // The phone title is bold and uses the larger Title size, unlike the tablet
                // title's Normal size.
                phoneTitleLabel.FontSize = GetNamedFontSize(DordetroNamedSize.Title);
                phoneRow.Children.Add(phoneTitleLabel);

                var phoneDetailStack = new StackLayout();
                Grid.SetRow(phoneDetailStack, 1);
                Grid.SetColumn(phoneDetailStack, 0);

                var phoneDetailLabel = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Start,
                    LineBreakMode = LineBreakMode.WordWrap,
                    VerticalTextAlignment = TextAlignment.Start
                };
                phoneDetailLabel.SetBinding(Label.TextProperty, new Binding("TableDetail"));
                phoneDetailLabel.SetDynamicResource(Label.TextColorProperty, "inactiveText");
                phoneDetailLabel.FontSize = GetNamedFontSize(DordetroNamedSize.Normal);
                phoneDetailStack.Children.Add(phoneDetailLabel);

                var phoneReasonLabel = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Start,
                    LineBreakMode = LineBreakMode.WordWrap,
                    VerticalTextAlignment = TextAlignment.Start
                };
                phoneReasonLabel.SetBinding(Label.TextProperty, new Binding("UpdateReason"));
                phoneReasonLabel.SetDynamicResource(Label.TextColorProperty, "inactiveText");
                phoneReasonLabel.FontSize = GetNamedFontSize(DordetroNamedSize.Normal);
                phoneDetailStack.Children.Add(phoneReasonLabel);

                phoneRow.Children.Add(phoneDetailStack);

                var phoneInstallStack = new StackLayout();
                Grid.SetRow(phoneInstallStack, 1);
                Grid.SetColumn(phoneInstallStack, 1);

                var phoneActionLabel = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    HorizontalTextAlignment = TextAlignment.End,
                    LineBreakMode = LineBreakMode.WordWrap,
                    VerticalTextAlignment = TextAlignment.Center
                };
                // Unlike the tablet label, the phone action text goes through
                // InstallActionConverter. If FindResource returns null, or the resource is not an
                // IValueConverter, the as cast yields null and the binding shows the raw Action
                // value.
                phoneActionLabel.SetBinding(Label.TextProperty, new Binding("Action", converter: FindResource("InstallActionConverter") as IValueConverter));
                phoneActionLabel.SetDynamicResource(Label.TextColorProperty, "inactiveText");
                phoneActionLabel.FontSize = GetNamedFontSize(DordetroNamedSize.Normal);
                phoneInstallStack.Children.Add(phoneActionLabel);

                var phoneInstalledLabel = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Center,
                    LineBreakMode = LineBreakMode.WordWrap,
                    VerticalTextAlignment = TextAlignment.Start
                };
                phoneInstalledLabel.SetBinding(Label.TextProperty, new Binding("LastInstalled", stringFormat: "{0: d/MM/yy HH:mm}"));
                phoneInstalledLabel.SetDynamicResource(Label.TextColorProperty, "inactiveText");
                phoneInstalledLabel.FontSize = GetNamedFontSize(DordetroNamedSize.Normal);
                phoneInstallStack.Children.Add(phoneInstalledLabel);

                phoneRow.Children.Add(phoneInstallStack);

                var phoneGrid = new Grid();
                phoneGrid.Children.Add(phoneSeparator);
                phoneGrid.Children.Add(phoneRow);

                // Default covers every idiom that is not Phone, such as tablet and desktop.
                var idiomView = new OnIdiom<View>
                {
                    Default = tabletGrid,
                    Phone = phoneGrid
                };

                var cell = new ViewCell();

                var nameScope = new NameScope();
                // Attaching a name scope to the cell lets the registered names be looked up from
                // it, the way named elements are in XAML-built templates.
                NameScope.SetNameScope(cell, nameScope);
                ((INameScope)nameScope).RegisterName("HistoryTemplateGridTablet", tabletGrid);
                // StyleId is set to the same name only when it is empty. A new Grid has none, so
                // here it takes the registered name.
                if (tabletGrid.StyleId == null)
                    tabletGrid.StyleId = "HistoryTemplateGridTablet";
                ((INameScope)nameScope).RegisterName("HistoryTemplateGridPhone", phoneGrid);
                if (phoneGrid.StyleId == null)
                    phoneGrid.StyleId = "HistoryTemplateGridPhone";

                // Assigning converts the OnIdiom to a View through its implicit conversion, which
                // picks one grid for the running device's idiom. Both grids are still built for
                // every cell.
                cell.View = idiomView;
                return cell;
            }

            private static double GetNamedFontSize(DordetroNamedSize namedSize)
            {
                var extension = new CustomNamedSizeExtension
                {
                    NamedSize = namedSize,
                    TargetType = "Label"
                };
                // ProvideValue receives a null service provider. The result is unboxed to double,
                // so a result of any other type throws InvalidCastException.
                return (double)((IMarkupExtension)extension).ProvideValue(null);
            }

            private object FindResource(string key)
            {
                foreach (var value in parentValues)
                {
                    // Values that are not VisualElements, and elements whose Resources is null,
                    // are skipped.
                    if (value is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var resource))
                        return resource;
                }

                // Fallback when no ancestor holds the key. The ?. guard handles a null
                // Application.Current.
                if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var appResource))
                    return appResource;

                // Null means not found, and callers must handle it.
                return null;
            }
        }
    }
}
