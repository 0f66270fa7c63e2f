/*
 * Builds in code the data template for the document library's group headers. Each header is a
 * stack holding a two-column grid and a thin separator line. The grid shows an icon glyph bound to
 * the group's IsExpand value, and the group's Key as a bold title. The title's size follows
 * TextScaleFactor on the grid's binding context, and colors come from dynamic resources.
 */
using Docunet.Behaviours;
using Prism.Navigation;
using Dordetro.Core;
using Dordetro.Core.Extensions;
using Dordetro.Core.Utilities.Fonts;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GridLength = Xamarin.Forms.GridLength;

namespace Docunet.Views.TabbedPages
{
    public partial class DocumentLibraryPage : ContentPage, IActiveAware, IDestructible
    {
        private DataTemplate CreateGroupHeaderTemplate()
        {
            // The factory lambda runs for each header the list creates, so every group gets its
            // own controls.
            return new DataTemplate(() =>
            {
                var headerGrid = new Grid
                {
                    Margin = new Thickness(0, 0, 0, 1),
                    Padding = new Thickness(4),
                    ColumnSpacing = 0,
                    RowSpacing = 0
                };
                // A dynamic resource, unlike a fixed color, keeps following later changes to the
                // resource dictionary.
                headerGrid.SetDynamicResource(VisualElement.BackgroundColorProperty, "listHeaderBackground");
                headerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // The 20-unit column holds the icon, and the star column gives the title all the
                // remaining width, where tail truncation cuts long keys.
                headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20) });
                headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var expandIcon = new Label
                {
                    Margin = new Thickness(0, 0, 0, 0),
                    FontFamily = FontUtils.FontAwesome,
                    HorizontalTextAlignment = TextAlignment.Start,
                    InputTransparent = true,
                    VerticalTextAlignment = TextAlignment.Center
                };
                Grid.SetRow(expandIcon, 0);
                Grid.SetColumn(expandIcon, 0);
                // With no source, the binding resolves against the group item. The as-cast yields
                // null for a non-converter, which leaves the binding without conversion.
                expandIcon.SetBinding(Label.TextProperty,
                    new Binding("IsExpand", converter: FindStaticResource("CollapsedConverter2") as IValueConverter));
                expandIcon.SetDynamicResource(Label.TextColorProperty, "activeText");
                var iconSize = new CustomNamedSizeExtension
                {
                    NamedSize = DordetroNamedSize.Subtitle,
                    TargetType = "Label"
                };
                // The extension is called once with a null service provider, so the icon's size is
                // fixed at creation and does not track later changes.
                expandIcon.FontSize = (double)((IMarkupExtension)iconSize).ProvideValue(null);
                headerGrid.Children.Add(expandIcon);

                var titleLabel = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    InputTransparent = true,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    VerticalTextAlignment = TextAlignment.Center
                };
                Grid.SetRow(titleLabel, 0);
                Grid.SetColumn(titleLabel, 1);
                // The DocumentLibraryGrid source makes this path read the grid's binding context
                // instead of the group item.
                titleLabel.SetBinding(Label.FontSizeProperty,
                    new Binding("BindingContext.TextScaleFactor",
                        converter: FindStaticResource("TitleTextSizeConverter") as IValueConverter,
                        source: DocumentLibraryGrid));
                titleLabel.SetBinding(Label.TextProperty, new Binding("Key"));
                titleLabel.SetDynamicResource(Label.TextColorProperty, "inactiveText");
                headerGrid.Children.Add(titleLabel);

                var separator = new BoxView
                {
                    HeightRequest = 1,
                    HorizontalOptions = LayoutOptions.Fill,
                    Opacity = 0.5,
                    VerticalOptions = LayoutOptions.End
                };
                separator.SetDynamicResource(VisualElement.BackgroundColorProperty, "activeText");

                // Zero spacing places the separator directly under the grid's 1-unit bottom
                // margin.
                var headerLayout = new StackLayout { Spacing = 0 };
                headerLayout.Children.Add(headerGrid);
                headerLayout.Children.Add(separator);
                return headerLayout;
            });
        }
    }
}
