/*
 * Builds, in code, the grid shown for an item with no installs: a themed background, a red message
 * whose text and font size come from converters, and a phone-only overlay whose tap runs a command
 * on the detail container's context. LoadDataTemplate creates the views, while FindReference and
 * FindResource look up named elements and resources through parentValues, which must be filled
 * before loading. Resource lookups fall back to application resources; element lookups return
 * null.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Docunet.Views {
    public partial class UpdatesDetailPage : global::Xamarin.Forms.ContentPage, Prism.Navigation.IDestructible {
        private sealed partial class NoInstallsItemTemplateLoader {
            /// <summary>
            /// Objects searched in array order by both lookups; the first match wins.
            /// </summary>
            internal object[] parentValues;
            internal object LoadDataTemplate() {
                var noInstallsItemLayout = new Grid();
                var nameScope = new NameScope();
                // Gives each template instance its own name scope, so the name registered next
                // cannot clash with the page's names.
                NameScope.SetNameScope(noInstallsItemLayout, nameScope);
                ((INameScope)nameScope).RegisterName("NoInstallsItemLayout", noInstallsItemLayout);
                // Only fills StyleId when nothing has set it yet.
                if (noInstallsItemLayout.StyleId == null) {
                    noInstallsItemLayout.StyleId = "NoInstallsItemLayout";
                }
                noInstallsItemLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("Visible"));

                object detailContainer = FindReference("DetailContainer");

                var column = new ColumnDefinition();
                // The width comes from the container's context rather than the row's item.
                column.SetBinding(ColumnDefinition.WidthProperty, new Binding("BindingContext.TableColumnWidth", source: detailContainer));
                noInstallsItemLayout.ColumnDefinitions.Add(column);

                var background = new BoxView();
                // A dynamic resource, so the colour follows later changes to that resource key.
                background.SetDynamicResource(VisualElement.BackgroundColorProperty, "inactiveBackground");
                noInstallsItemLayout.Children.Add(background);

                var message = new Label();
                message.Margin = new Thickness(0, 0, 0, 1);
                message.SetBinding(Label.FontSizeProperty, new Binding(
                    "BindingContext.TextScaleFactor",
                    converter: FindResource("TitleTextSizeConverter") as IValueConverter,
                    source: detailContainer));
                message.HorizontalOptions = LayoutOptions.FillAndExpand;
                // Binds the whole item, read through the grid's BindingContext, into a converter
                // given "Installs" as its parameter.
                message.SetBinding(Label.TextProperty, new Binding(
                    "BindingContext",
                    converter: FindResource("MandatoryBoolToStringConverter") as IValueConverter,
                    converterParameter: "Installs",
                    source: noInstallsItemLayout));
                message.TextColor = Color.Red;
                message.VerticalTextAlignment = TextAlignment.Center;
                noInstallsItemLayout.Children.Add(message);

                var showMasterArea = new BoxView();
                // OnIdiom resolves to the value for the running device idiom, so this overlay
                // shows only on phones.
                showMasterArea.IsVisible = (bool)new OnIdiom<bool> { Desktop = false, Phone = true, Tablet = false };
                var showMasterTap = new TapGestureRecognizer();
                showMasterTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.ShowMasterCommand", source: detailContainer));
                showMasterArea.GestureRecognizers.Add(showMasterTap);
                noInstallsItemLayout.Children.Add(showMasterArea);

                return noInstallsItemLayout;
            }

            /// <summary>
            /// Skips parents without a name scope and returns null when parentValues is null or no
            /// scope holds the name.
            /// </summary>
            private object FindReference(string name) {
                if (parentValues == null) {
                    return null;
                }
                foreach (object parent in parentValues) {
                    if (parent is BindableObject bindable) {
                        object found = NameScope.GetNameScope(bindable)?.FindByName(name);
                        if (found != null) {
                            return found;
                        }
                    }
                }
                return null;
            }

            /// <summary>
            /// A missing key yields null, and so does a non-converter value after the `as` casts
            /// above, leaving those bindings without a converter.
            /// </summary>
            private object FindResource(string key) {
                if (parentValues != null) {
                    foreach (object parent in parentValues) {
                        if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out object value)) {
                            return value;
                        }
                    }
                }
                if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out object appValue)) {
                    return appValue;
                }
                return null;
            }
        }
    }
}
