/*
 * Builds the visual tree for one group header in the installs tree in code. The header is a grid
 * row with an expander glyph, the group name and an install action, followed by a thin separator.
 * LoadDataTemplate creates the elements and wires their bindings, while FindReference and
 * FindResource resolve names and resources from parentValues, which must be filled before
 * LoadDataTemplate runs. Font sizes follow the TextScaleFactor of the element named
 * DetailContainer. Colors come from dynamic resources, so they follow later resource changes.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Prism.Navigation;
using Dordetro.Core.Effects;
using Dordetro.Core.Utilities.Fonts;

namespace Docunet.Views
{
    public partial class InstallsDetailPage : ContentPage, IDestructible
    {
        private sealed partial class InstallTreeGroupTemplateLoader
        {
            /// <summary>
            /// Objects searched in order for named elements and resources, where the first match
            /// wins. A null array makes both lookups throw when they iterate it.
            /// </summary>
            internal object[] parentValues;
            /// <summary>
            /// Returns a new StackLayout on each call, so every group gets its own elements.
            /// DetailContainer and the text size converter are resolved once and shared by all
            /// three font size bindings.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var template = new StackLayout
                {
                    StyleId = "UpdateGroupTemplate",
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Spacing = 0d,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                // Gives the template its own name scope and registers the root in it, so each
                // template instance resolves UpdateGroupTemplate within its own scope.
                var nameScope = new NameScope();
                NameScope.SetNameScope(template, nameScope);
                ((INameScope)nameScope).RegisterName("UpdateGroupTemplate", template);

                var detailContainer = FindReference("DetailContainer");
                var textSizeConverter = FindResource("GroupTextSizeConverter") as IValueConverter;

                // The first column is a fixed 22 units for the expander glyph. The star column
                // gives the name the remaining width, and the auto column fits the install label,
                // which asks for at least 110 units.
                var header = new Grid
                {
                    Padding = new Thickness(5d, 0d, 5d, 0d),
                    ColumnSpacing = 0d,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto }
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(22d) },
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Auto }
                    }
                };
                header.SetDynamicResource(VisualElement.BackgroundColorProperty, "activeBackground");

                var expander = new Label
                {
                    Margin = new Thickness(0d, 0d, 0d, 0d),
                    FontFamily = FontUtils.FontAwesome,
                    HorizontalTextAlignment = TextAlignment.Start,
                    InputTransparent = true,
                    VerticalTextAlignment = TextAlignment.Center
                };
                Grid.SetRow(expander, 0);
                Grid.SetColumn(expander, 0);
                expander.SetBinding(Label.FontSizeProperty, new Binding("BindingContext.TextScaleFactor", converter: textSizeConverter, source: detailContainer));
                // No source is given, so IsExpanded is read from the group item inherited as this
                // label's binding context. The converter supplies the text drawn in the icon font.
                expander.SetBinding(Label.TextProperty, new Binding("IsExpanded", converter: FindResource("CollapsedConverter2") as IValueConverter));
                expander.SetDynamicResource(Label.TextColorProperty, "activeText");
                header.Children.Add(expander);

                var groupName = new Label
                {
                    Margin = new Thickness(0d, 8d, 5d, 8d),
                    FontAttributes = FontAttributes.Bold,
                    LineBreakMode = LineBreakMode.WordWrap,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    VerticalTextAlignment = TextAlignment.Center
                };
                Grid.SetRow(groupName, 0);
                Grid.SetColumn(groupName, 1);
                groupName.SetBinding(Label.FontSizeProperty, new Binding("BindingContext.TextScaleFactor", converter: textSizeConverter, source: detailContainer));
                // The template's BindingContext is the same group item that the expander reaches
                // through inheritance.
                groupName.SetBinding(Label.TextProperty, new Binding("BindingContext.Name", source: template));
                groupName.SetDynamicResource(Label.TextColorProperty, "activeText");
                header.Children.Add(groupName);

                // Spans the name and install columns and is added before the install label, so the
                // label is drawn above it and keeps its own tap. On tablets and desktops it is
                // hidden, leaving the install label as the only tappable part of the header.
                var masterTapArea = new BoxView
                {
                    IsVisible = Device.Idiom == TargetIdiom.Phone
                };
                Grid.SetRow(masterTapArea, 0);
                Grid.SetColumn(masterTapArea, 1);
                Grid.SetColumnSpan(masterTapArea, 2);
                var showMasterTap = new TapGestureRecognizer();
                showMasterTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.ShowMasterCommand", source: detailContainer));
                masterTapArea.GestureRecognizers.Add(showMasterTap);
                header.Children.Add(masterTapArea);

                var installLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HorizontalTextAlignment = TextAlignment.End,
                    LineBreakMode = LineBreakMode.NoWrap,
                    MinimumWidthRequest = 110d,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    VerticalTextAlignment = TextAlignment.Center
                };
                Grid.SetRow(installLabel, 0);
                Grid.SetColumn(installLabel, 2);
                // Platforms not listed keep the default zero margin. UWP gets a wider right gap of
                // 15 units.
                switch (Device.RuntimePlatform)
                {
                    case Device.iOS:
                    case Device.Android:
                        installLabel.Margin = new Thickness(0d, 0d, 5d, 0d);
                        break;
                    case Device.UWP:
                        installLabel.Margin = new Thickness(0d, 0d, 15d, 0d);
                        break;
                }
                installLabel.SetBinding(Label.FontSizeProperty, new Binding("BindingContext.TextScaleFactor", converter: textSizeConverter, source: detailContainer));
                installLabel.SetBinding(Label.TextProperty, new Binding("BindingContext.InstallGroupHeaderLabel", source: template));
                installLabel.SetDynamicResource(Label.TextColorProperty, "activeHighlight");
                var installTap = new TapGestureRecognizer();
                installTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.DocunetUpdateService.AttemptInstallCommand", source: detailContainer));
                // Passes the whole group item to AttemptInstallCommand, so the command receives
                // the group that was tapped.
                installTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("BindingContext", source: template));
                installLabel.GestureRecognizers.Add(installTap);
                installLabel.Effects.Add(new HandEffect());
                header.Children.Add(installLabel);

                template.Children.Add(header);

                // A 1-unit line at half opacity, in the text color, separates this header from the
                // content below it.
                var separator = new BoxView
                {
                    HeightRequest = 1d,
                    Opacity = 0.5
                };
                separator.SetDynamicResource(VisualElement.BackgroundColorProperty, "activeText");
                template.Children.Add(separator);

                return template;
            }

            /// <summary>
            /// Returns the first element with this name found in any parent's name scope, skipping
            /// values that are not bindable or have no scope. Returns null when nothing matches.
            /// </summary>
            private object FindReference(string name)
            {
                foreach (var value in parentValues)
                {
                    if (value is BindableObject bindable && NameScope.GetNameScope(bindable) is INameScope scope)
                    {
                        var found = scope.FindByName(name);
                        if (found != null)
                            return found;
                    }
                }
                return null;
            }

            /// <summary>
            /// Checks each parent's local Resources before the application dictionary, so a key on
            /// a parent overrides an app-wide one. Returns null when the key is absent everywhere,
            /// which makes the callers' converter casts null and leaves their bindings without a
            /// converter.
            /// </summary>
            private object FindResource(string key)
            {
                foreach (var value in parentValues)
                {
                    if (value is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var resource))
                        return resource;
                }
                var appResources = Application.Current?.Resources;
                if (appResources != null && appResources.TryGetValue(key, out var appResource))
                    return appResource;
                return null;
            }
        }
    }
}
