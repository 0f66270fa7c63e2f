/*
 * Builds the header view for each update group on UpdatesDetailPage in code: a grid whose
 * background follows the group's Level, a bold name on the left, a tappable title on the right,
 * and a thin separator below. Converters and named elements are looked up through parentValues in
 * array order, with application resources or null as the fallback. parentValues must therefore be
 * assigned before LoadDataTemplate runs. Taps go to commands on the binding context of the element
 * named "DetailContainer", not on the group itself.
 */
using Dordetro.Core.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Docunet.Views
{
    public partial class UpdatesDetailPage : ContentPage, Prism.Navigation.IDestructible
    {
        private sealed partial class UpdateGroupTemplateLoader
        {
            /// <summary>
            /// Ancestor objects searched by FindResource and FindReference, in array order, where
            /// the first match wins; it must be set before LoadDataTemplate is called.
            /// </summary>
            internal object[] parentValues;
            // Builds the header used to display the update groups in the UpdatesDetailPage
            internal object LoadDataTemplate()
            {
                // Zero spacing keeps the separator flush against the bottom of the header grid.
                var layout = new StackLayout
                {
                    Spacing = 0
                };

                var groupTemplate = new Grid
                {
                    StyleId = "UpdateGroupTemplate",
                    Padding = new Thickness(5, 10, 5, 10),
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto }
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = GridLength.Auto }
                    }
                };
                // The converter turns the group's Level into a colour, so the header background
                // changes whenever Level changes.
                groupTemplate.SetBinding(VisualElement.BackgroundColorProperty,
                    new Binding("Level",
                        converter: (IValueConverter)FindResource("HeaderLevelToColourConverter")));

                var nameLabel = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                Grid.SetRow(nameLabel, 0);
                Grid.SetColumn(nameLabel, 0);
                // With no explicit source, this path is read from the label's own binding context,
                // so the group object must expose a BindingContext with TextScaleFactor. The title
                // label uses the same binding, so both labels scale together.
                nameLabel.SetBinding(Label.FontSizeProperty,
                    new Binding("BindingContext.TextScaleFactor",
                        converter: (IValueConverter)FindResource("GroupTextSizeConverter")));
                // The converter gets the element named "InstalledUpdateListView" as its parameter,
                // or null if no ancestor name scope contains that name.
                nameLabel.SetBinding(Label.TextProperty,
                    new Binding("Key",
                        converter: (IValueConverter)FindResource("UpdateGroupNameConverter"),
                        converterParameter: FindReference("InstalledUpdateListView")));
                nameLabel.SetDynamicResource(Label.TextColorProperty, "activeText");
                groupTemplate.Children.Add(nameLabel);

                // The box spans both columns and is added after nameLabel, so it sits above it and
                // catches taps across the row. Because titleLabel is added later, titleLabel still
                // receives taps in the right column. The box is visible only on phones, so the row
                // toggles the master pane only there.
                var toggleBox = new BoxView
                {
                    IsVisible = Device.Idiom == TargetIdiom.Phone ? true : false
                };
                Grid.SetRow(toggleBox, 0);
                Grid.SetColumn(toggleBox, 0);
                Grid.SetColumnSpan(toggleBox, 2);
                var showMasterTap = new TapGestureRecognizer();
                // The explicit source makes this path read the detail container's view model
                // rather than the group item.
                showMasterTap.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("BindingContext.ShowMasterCommand",
                        source: FindReference("DetailContainer")));
                toggleBox.GestureRecognizers.Add(showMasterTap);
                groupTemplate.Children.Add(toggleBox);

                // The right margin is 20 on UWP and 5 on iOS and Android; other platforms get
                // zero.
                var titleLabel = new Label
                {
                    Margin = Device.RuntimePlatform == Device.UWP
                        ? new Thickness(0, 0, 20, 0)
                        : Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.Android
                            ? new Thickness(0, 0, 5, 0)
                            : new Thickness(),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HorizontalTextAlignment = TextAlignment.End,
                    LineBreakMode = LineBreakMode.NoWrap,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    VerticalTextAlignment = TextAlignment.Center
                };
                Grid.SetRow(titleLabel, 0);
                Grid.SetColumn(titleLabel, 1);
                titleLabel.SetBinding(Label.FontSizeProperty,
                    new Binding("BindingContext.TextScaleFactor",
                        converter: (IValueConverter)FindResource("GroupTextSizeConverter")));
                titleLabel.SetBinding(Label.TextProperty,
                    new Binding("Key",
                        converter: (IValueConverter)FindResource("UpdateGroupHeaderTitleConverter"),
                        converterParameter: FindReference("InstalledUpdateListView")));
                titleLabel.SetDynamicResource(Label.TextColorProperty, "activeHighlight");

                var installTap = new TapGestureRecognizer();
                installTap.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("BindingContext.AttemptInstallCommand",
                        source: FindReference("DetailContainer")));
                // Binding to the grid's BindingContext passes the tapped group item to
                // AttemptInstallCommand.
                installTap.SetBinding(TapGestureRecognizer.CommandParameterProperty,
                    new Binding("BindingContext", source: groupTemplate));
                titleLabel.GestureRecognizers.Add(installTap);
                titleLabel.Effects.Add(new HandEffect());
                groupTemplate.Children.Add(titleLabel);

                layout.Children.Add(groupTemplate);

                var separator = new BoxView
                {
                    HeightRequest = 1
                };
                separator.SetDynamicResource(VisualElement.BackgroundColorProperty, "separator");
                layout.Children.Add(separator);

                return layout;
            }

            /// <summary>
            /// VisualElement entries are checked first, and other parent types are skipped. If no
            /// ancestor dictionary holds the key, the application dictionary's indexer is used,
            /// which throws KeyNotFoundException when the key is absent there too.
            /// </summary>
            private object FindResource(string key)
            {
                foreach (var parent in parentValues)
                {
                    if (parent is VisualElement element
                        && element.Resources != null
                        && element.Resources.TryGetValue(key, out var value))
                    {
                        return value;
                    }
                }

                return Application.Current.Resources[key];
            }

            /// <summary>
            /// Each BindableObject's name scope is queried in turn, and the first element found
            /// wins. Null is returned when no scope knows the name, so callers get no element
            /// rather than an exception.
            /// </summary>
            private object FindReference(string name)
            {
                foreach (var parent in parentValues)
                {
                    if (parent is BindableObject bindable)
                    {
                        var found = NameScope.GetNameScope(bindable)?.FindByName(name);
                        if (found != null)
                        {
                            return found;
                        }
                    }
                }

                return null;
            }
        }
    }
}
