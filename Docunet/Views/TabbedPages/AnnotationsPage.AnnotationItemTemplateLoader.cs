/*
 * Builds in code the visual tree for one annotation entry in a list. An effects view adds ripple
 * and long-press handling around a stack that holds a separator and a grid with four rows and five
 * columns. The grid holds the category, title, quote, an error row with a repair tap target, a
 * delete image and a drag handle. Item data binds to the entry's own binding context, while
 * commands and the edit-mode flag bind through the BindingContext of the element named
 * DocunetPageContainer. FindReference and FindResource look names and keys up in parentValues, so
 * that array has to be set before LoadDataTemplate runs.
 */
using Syncfusion.ListView.XForms;
using Syncfusion.XForms.EffectsView;
using Dordetro.Core.Effects;
using Dordetro.Core.Extensions;
using Dordetro.Core.Utilities.Fonts;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Docunet.Views.TabbedPages
{
    public partial class AnnotationsPage : ContentPage, Behaviours.IActiveAware, Prism.Navigation.IDestructible
    {
        private sealed partial class AnnotationItemTemplateLoader
        {
            /// <summary>
            /// Ancestor objects searched from first to last by FindReference and FindResource. The
            /// first match wins, so an earlier entry shadows a later one with the same name or key.
            /// When it is null, FindReference returns null and FindResource can only fall back to
            /// application resources.
            /// </summary>
            internal object[] parentValues;
            /// <summary>
            /// Each call returns a new tree with its own name scope, so list entries never share
            /// controls.
            /// </summary>
            internal object LoadDataTemplate()
            {
                // Looked up once and used as the binding Source for every page-level command and
                // for the ShowAnnotationEdit flag below.
                object pageContainer = FindReference("DocunetPageContainer");

                var root = new StackLayout { Spacing = 0 };

                // The scope is attached to this entry's root, so the names registered at the end
                // resolve per entry and the same names can repeat in every row.
                var nameScope = new NameScope();
                NameScope.SetNameScope(root, nameScope);

                var effectsView = new SfEffectsView();
                Grid.SetRow(effectsView, 0);
                Grid.SetColumn(effectsView, 0);
                effectsView.SetValue(SfEffectsView.AutoResetEffectProperty, AutoResetEffects.None);
                effectsView.SetValue(SfEffectsView.CornerRadiusProperty, new Thickness(0, 4, 4, 4));
                effectsView.SetValue(SfEffectsView.FadeOutRippleProperty, true);
                effectsView.SetValue(SfEffectsView.LongPressEffectsProperty, SfEffects.Scale);
                // A long press runs the page's OnAnnotationHeldCommand. The parameter binding "."
                // passes the whole item bound to this entry, not one of its properties.
                effectsView.SetBinding(SfEffectsView.LongPressedCommandProperty, new Binding("BindingContext.OnAnnotationHeldCommand", source: pageContainer));
                effectsView.SetBinding(SfEffectsView.LongPressedCommandParameterProperty, new Binding("."));
                effectsView.SetDynamicResource(SfEffectsView.RippleColorProperty, "activeHighlight");

                var pressedGesture = new TapGestureRecognizer();
                // A short tap on the same effects view runs OnAnnotationPressedCommand, also with
                // the whole item as parameter.
                pressedGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.OnAnnotationPressedCommand", source: pageContainer));
                pressedGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                effectsView.GestureRecognizers.Add(pressedGesture);

                var itemTemplate = new StackLayout { WidthRequest = 300 };
                // The background follows the item's Active flag through a converter found by key.
                // If the key is not found, the `as` cast yields null and the binding runs with no
                // converter.
                itemTemplate.SetBinding(VisualElement.BackgroundColorProperty, new Binding("Active", converter: FindResource("TOCActiveItemBackgroundConverter") as IValueConverter));

                var separator = new BoxView
                {
                    HeightRequest = 1,
                    HorizontalOptions = LayoutOptions.Fill
                };
                separator.SetDynamicResource(VisualElement.BackgroundColorProperty, "separator");
                itemTemplate.Children.Add(separator);

                var itemGrid = new Grid
                {
                    Margin = new Thickness(0, 0, 0, 1),
                    RowSpacing = 5,
                    WidthRequest = 300
                };
                // Four auto-height rows hold category, title, quote and error. Column 0 holds the
                // delete image, columns 1 to 3 share the star width for content, and column 4
                // holds the drag handle.
                itemGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                itemGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                itemGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                itemGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                // Category row
                var categoryStack = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                Grid.SetRow(categoryStack, 0);
                Grid.SetColumn(categoryStack, 1);
                // Spans the three star columns 1 to 3, as the title, quote and error rows do,
                // which keeps columns 0 and 4 free for the side controls.
                Grid.SetColumnSpan(categoryStack, 3);

                var categoryImage = new Image { WidthRequest = 25 };
                // The image takes space only when the category reports that it has one.
                categoryImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("Category.HasImage"));
                categoryImage.SetBinding(Image.SourceProperty, new Binding("Category.Image"));
                categoryStack.Children.Add(categoryImage);

                var categoryLabel = new Label
                {
                    Margin = new Thickness(5, 5, 5, 5),
                    HorizontalOptions = LayoutOptions.Start,
                    InputTransparent = true,
                    LineBreakMode = LineBreakMode.WordWrap,
                    VerticalTextAlignment = TextAlignment.Center
                };
                categoryLabel.SetBinding(VisualElement.BackgroundColorProperty, new Binding("Category.BackgroundColor"));
                // The same converter and TextScaleFactor source are used for the category, title
                // and quote font sizes, so all three scale together.
                categoryLabel.SetBinding(Label.FontSizeProperty, new Binding("TextScaleFactor", converter: FindResource("TitleTextSizeConverter") as IValueConverter));
                // The category label shows the item's Text after AnnotationTitleConverter, not a
                // property of Category; only its colours come from the category.
                categoryLabel.SetBinding(Label.TextProperty, new Binding("Text", converter: FindResource("AnnotationTitleConverter") as IValueConverter));
                categoryLabel.SetBinding(Label.TextColorProperty, new Binding("Category.TextColor"));
                categoryStack.Children.Add(categoryLabel);
                itemGrid.Children.Add(categoryStack);

                // Title row
                var titleLabel = new Label
                {
                    Margin = new Thickness(5, 0, 5, 0),
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    InputTransparent = true,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    VerticalTextAlignment = TextAlignment.Center
                };
                Grid.SetRow(titleLabel, 1);
                Grid.SetColumn(titleLabel, 1);
                Grid.SetColumnSpan(titleLabel, 3);
                titleLabel.SetBinding(Label.FontSizeProperty, new Binding("TextScaleFactor", converter: FindResource("TitleTextSizeConverter") as IValueConverter));
                // Line break mode is bound as well, so the item decides whether its title wraps or
                // is cut off.
                titleLabel.SetBinding(Label.LineBreakModeProperty, new Binding("AnnotationTitleLineBreak"));
                titleLabel.SetBinding(Label.TextProperty, new Binding("AnnotationTitle"));
                titleLabel.SetDynamicResource(Label.TextColorProperty, "activeText");
                itemGrid.Children.Add(titleLabel);

                // Quote row
                var quoteLabel = new Label
                {
                    Margin = new Thickness(20, 0, 5, 0),
                    FontAttributes = FontAttributes.Italic,
                    InputTransparent = true,
                    LineBreakMode = LineBreakMode.WordWrap,
                    VerticalTextAlignment = TextAlignment.Center
                };
                Grid.SetRow(quoteLabel, 2);
                Grid.SetColumn(quoteLabel, 1);
                Grid.SetColumnSpan(quoteLabel, 3);
                quoteLabel.SetBinding(Label.FontSizeProperty, new Binding("TextScaleFactor", converter: FindResource("TitleTextSizeConverter") as IValueConverter));
                // The quote is visible only while the item is Active, the same flag that drives
                // the row background.
                quoteLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Active"));
                quoteLabel.SetBinding(Label.TextProperty, new Binding("TruncatedQuote"));
                quoteLabel.SetDynamicResource(Label.TextColorProperty, "activeText");
                itemGrid.Children.Add(quoteLabel);

                // Error row
                var errorGrid = new Grid
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(0)
                };
                Grid.SetRow(errorGrid, 3);
                Grid.SetColumn(errorGrid, 1);
                Grid.SetColumnSpan(errorGrid, 3);
                // The whole error row, including its repair tap target, is hidden unless the
                // item's ShowErrorStatus is true.
                errorGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowErrorStatus"));

                var errorStack = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 5
                };

                var warningImage = new Image
                {
                    Aspect = Aspect.AspectFit,
                    HeightRequest = 18
                };
                warningImage.SetBinding(Image.SourceProperty, new Binding("WarningImage"));
                errorStack.Children.Add(warningImage);

                var errorLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    LineBreakMode = LineBreakMode.WordWrap,
                    VerticalTextAlignment = TextAlignment.Center
                };
                errorLabel.SetBinding(Label.TextProperty, new Binding("Status.ErrorMessage"));
                errorLabel.SetDynamicResource(Label.TextColorProperty, "activeText");
                // The size is set once from a named size instead of being bound to
                // TextScaleFactor, so the error text does not follow the item's scale factor.
                errorLabel.FontSize = GetNamedSize(DordetroNamedSize.Header);
                errorStack.Children.Add(errorLabel);
                errorGrid.Children.Add(errorStack);

                // The box view is added to errorGrid after errorStack and shares its single cell,
                // so it sits over the message and takes taps across the whole error row.
                var repairOverlay = new BoxView { Margin = new Thickness(0) };
                var repairGesture = new TapGestureRecognizer();
                // Tapping the error row runs the page's OnRepairAnnotationsSelectedCommand with
                // the whole item as parameter.
                repairGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.OnRepairAnnotationsSelectedCommand", source: pageContainer));
                repairGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                repairOverlay.GestureRecognizers.Add(repairGesture);
                repairOverlay.Effects.Add(new HandEffect());
                errorGrid.Children.Add(repairOverlay);
                itemGrid.Children.Add(errorGrid);

                // Delete image
                var deleteImage = new Image
                {
                    Margin = new Thickness(5, 5, 0, 5),
                    WidthRequest = 25
                };
                Grid.SetRow(deleteImage, 0);
                // Spans all four rows in column 0, so the image sits beside the whole entry rather
                // than one row.
                Grid.SetRowSpan(deleteImage, 4);
                Grid.SetColumn(deleteImage, 0);
                // Shown only while the page's ShowAnnotationEdit is true; the drag handle uses the
                // same flag, so both side controls appear together.
                deleteImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.ShowAnnotationEdit", source: pageContainer));
                deleteImage.SetBinding(Image.SourceProperty, new Binding("SelectedImage"));

                var deleteGesture = new TapGestureRecognizer();
                deleteGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.AnnotationForDeleteCommand", source: pageContainer));
                // Unlike the other commands, delete passes the item's Id rather than the item
                // itself.
                deleteGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("Id"));
                deleteImage.GestureRecognizers.Add(deleteGesture);
                itemGrid.Children.Add(deleteImage);

                // Drag handle
                var dragIndicator = new DragIndicatorView
                {
                    ListView = FindReference("AnnotationResultsDataControl") as SfListView,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetRow(dragIndicator, 0);
                Grid.SetRowSpan(dragIndicator, 4);
                Grid.SetColumn(dragIndicator, 4);
                dragIndicator.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.ShowAnnotationEdit", source: pageContainer));

                var hamburgerText = new Label
                {
                    Margin = new Thickness(0, 0, 20, 0),
                    FontFamily = FontUtils.FontAwesome,
                    HorizontalTextAlignment = TextAlignment.End,
                    IsVisible = true,
                    Text = "\uF0C9",
                    TextColor = Color.Gray,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    VerticalTextAlignment = TextAlignment.Center
                };
                // The glyph size comes from the ExtraLarge named size, fixed at build time like
                // the error text.
                hamburgerText.FontSize = GetNamedSize(DordetroNamedSize.ExtraLarge);
                dragIndicator.Content = hamburgerText;
                itemGrid.Children.Add(dragIndicator);

                itemTemplate.Children.Add(itemGrid);
                // Assembled from the inside out: the grid goes into the item stack, the stack into
                // the effects view and the effects view into the root.
                effectsView.Content = itemTemplate;
                root.Children.Add(effectsView);

                // Names are registered only after the tree is complete, into the scope attached to
                // the root.
                RegisterName(nameScope, "AnnotationItemTemplate", itemTemplate);
                RegisterName(nameScope, "AnnotationsQuoteLabel", quoteLabel);
                RegisterName(nameScope, "hamburgerText", hamburgerText);

                return root;
            }

            /// <summary>
            /// Registers the element under the name and copies the name into StyleId only when
            /// StyleId is still null, so a StyleId set earlier is kept.
            /// </summary>
            private static void RegisterName(INameScope nameScope, string name, Element element)
            {
                nameScope.RegisterName(name, element);
                if (element.StyleId == null)
                {
                    element.StyleId = name;
                }
            }

            /// <summary>
            /// Uses CustomNamedSizeExtension with a Label target type and calls ProvideValue with a
            /// null service provider, so the extension must produce its value without services. The
            /// result is unboxed to double, which throws if ProvideValue returns null or a
            /// different type.
            /// </summary>
            private static double GetNamedSize(DordetroNamedSize size)
            {
                var extension = new CustomNamedSizeExtension
                {
                    NamedSize = size,
                    TargetType = "Label"
                };
                return (double)((IMarkupExtension)extension).ProvideValue(null);
            }

            /// <summary>
            /// Walks parentValues in order and asks each BindableObject for its attached name
            /// scope. Entries that are not bindable, or that have no scope, are skipped. The first
            /// non-null FindByName result is returned, and null comes back when nothing matches or
            /// parentValues is null.
            /// </summary>
            private object FindReference(string name)
            {
                if (parentValues == null)
                {
                    return null;
                }

                foreach (object parent in parentValues)
                {
                    if (parent is BindableObject bindable)
                    {
                        INameScope scope = NameScope.GetNameScope(bindable);
                        object found = scope?.FindByName(name);
                        if (found != null)
                        {
                            return found;
                        }
                    }
                }

                return null;
            }

            /// <summary>
            /// Looks at each VisualElement's Resources in parentValues order and then falls back to
            /// application resources. For example, a key missing from every parent but defined at
            /// application level returns the application value. Null comes back when no dictionary
            /// has the key, and callers then receive no converter.
            /// </summary>
            private object FindResource(string key)
            {
                if (parentValues != null)
                {
                    foreach (object parent in parentValues)
                    {
                        if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out object value))
                        {
                            return value;
                        }
                    }
                }

                // The null-conditional operator covers the case where no current Application
                // exists, and the method then returns null.
                if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out object appValue))
                {
                    return appValue;
                }

                return null;
            }
        }
    }
}
