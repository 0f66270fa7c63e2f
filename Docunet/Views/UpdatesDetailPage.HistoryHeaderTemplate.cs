/*
 * Builds the header row for the update history list on UpdatesDetailPage in code rather than
 * markup. LoadDataTemplate returns a DataTemplate whose factory creates a new ViewCell each time
 * it runs. On a phone the cell holds one centred "Update History" title. On every other idiom it
 * holds a four-column grid of bold captions that name the history fields. Text and background
 * colours are bound to dynamic resources, so theme changes reach cells that already exist. Font
 * sizes come from a custom named-size extension that is evaluated with no service provider.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Prism.Navigation;

namespace Docunet.Views
{
    public partial class UpdatesDetailPage : ContentPage, IDestructible
    {
        /// <summary>
        /// All views are created inside the factory lambda, so each cell the template produces gets
        /// its own grid and labels. A Xamarin.Forms view can have only one parent, so cells cannot
        /// share one view instance.
        /// </summary>
        private DataTemplate LoadDataTemplate()
        {
            return new DataTemplate(() =>
            {
                // The padding of 5 on every side insets the captions. The bottom margin of 1
                // leaves a one-unit gap under the header, where whatever lies behind the cell
                // shows through.
                var grid = new Grid()
                {
                    Padding = new Thickness(5, 5, 5, 5),
                    Margin = new Thickness(0, 0, 0, 1)
                };
                // The colour is looked up under the "activeBackground" key and reapplied whenever
                // that resource entry changes. If the key is never defined, the grid keeps its
                // default background.
                grid.SetDynamicResource(VisualElement.BackgroundColorProperty, "activeBackground");
                // The converter parses "30" as an absolute height, so the header row is fixed at
                // 30 units and does not size to its text.
                grid.RowDefinitions.Add(new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("30") });
                // The star widths 2*, *, 2* and * split the width into six shares. With 600 units
                // available, the columns get 200, 100, 200 and 100.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("2*") });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("2*") });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") });

                // Tail truncation ends an over-long caption with an ellipsis, so it stays on one
                // line inside the fixed 30-unit row.
                var label1 = new Label()
                {
                    FontAttributes = (FontAttributes)new FontAttributesConverter().ConvertFromInvariantString("Bold"),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HorizontalTextAlignment = (TextAlignment)new TextAlignmentConverter().ConvertFromInvariantString("Start"),
                    LineBreakMode = LineBreakMode.TailTruncation,
                    Text = "Document",
                    VerticalTextAlignment = (TextAlignment)new TextAlignmentConverter().ConvertFromInvariantString("Center")
                };
                label1.SetDynamicResource(Label.TextColorProperty, "activeText");
                // ProvideValue is called with null in place of a service provider. If the result
                // is not a double, the as-cast yields null and the font size falls back to
                // default(double), which is 0.
                label1.FontSize = new Dordetro.Core.Extensions.CustomNamedSizeExtension
                {
                    NamedSize = Dordetro.Core.Extensions.DordetroNamedSize.FontSmaller,
                    TargetType = "Label"
                }.ProvideValue(null) as double? ?? default(double);
                // The column and row arguments put each caption in row 0. The captions run left to
                // right across columns 0 to 3 in the order they are added.
                grid.Children.Add(label1, 0, 0);

                var label2 = new Label()
                {
                    FontAttributes = (FontAttributes)new FontAttributesConverter().ConvertFromInvariantString("Bold"),
                    HorizontalTextAlignment = (TextAlignment)new TextAlignmentConverter().ConvertFromInvariantString("Start"),
                    LineBreakMode = LineBreakMode.TailTruncation,
                    Text = "Action",
                    VerticalTextAlignment = (TextAlignment)new TextAlignmentConverter().ConvertFromInvariantString("Center")
                };
                label2.SetDynamicResource(Label.TextColorProperty, "activeText");
                label2.FontSize = new Dordetro.Core.Extensions.CustomNamedSizeExtension
                {
                    NamedSize = Dordetro.Core.Extensions.DordetroNamedSize.FontSmaller,
                    TargetType = "Label"
                }.ProvideValue(null) as double? ?? default(double);
                grid.Children.Add(label2, 1, 0);

                var label3 = new Label()
                {
                    FontAttributes = (FontAttributes)new FontAttributesConverter().ConvertFromInvariantString("Bold"),
                    HorizontalTextAlignment = (TextAlignment)new TextAlignmentConverter().ConvertFromInvariantString("Start"),
                    LineBreakMode = LineBreakMode.TailTruncation,
                    Text = "Update Reason",
                    VerticalTextAlignment = (TextAlignment)new TextAlignmentConverter().ConvertFromInvariantString("Center")
                };
                label3.SetDynamicResource(Label.TextColorProperty, "activeText");
                label3.FontSize = new Dordetro.Core.Extensions.CustomNamedSizeExtension
                {
                    NamedSize = Dordetro.Core.Extensions.DordetroNamedSize.FontSmaller,
                    TargetType = "Label"
                }.ProvideValue(null) as double? ?? default(double);
                grid.Children.Add(label3, 2, 0);

                var label4 = new Label()
                {
                    FontAttributes = (FontAttributes)new FontAttributesConverter().ConvertFromInvariantString("Bold"),
                    HorizontalTextAlignment = (TextAlignment)new TextAlignmentConverter().ConvertFromInvariantString("Start"),
                    LineBreakMode = LineBreakMode.TailTruncation,
                    Text = "Date Actioned",
                    VerticalTextAlignment = (TextAlignment)new TextAlignmentConverter().ConvertFromInvariantString("Center")
                };
                label4.SetDynamicResource(Label.TextColorProperty, "activeText");
                label4.FontSize = new Dordetro.Core.Extensions.CustomNamedSizeExtension
                {
                    NamedSize = Dordetro.Core.Extensions.DordetroNamedSize.FontSmaller,
                    TargetType = "Label"
                }.ProvideValue(null) as double? ?? default(double);
                grid.Children.Add(label4, 3, 0);

                // The phone title uses the FontSmall size rather than FontSmaller and is not bold.
                // It is centred on both axes instead of sitting in a column.
                var historyLabel = new Label()
                {
                    HorizontalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = (TextAlignment)new TextAlignmentConverter().ConvertFromInvariantString("Center"),
                    Text = "Update History",
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = new Dordetro.Core.Extensions.CustomNamedSizeExtension
                    {
                        NamedSize = Dordetro.Core.Extensions.DordetroNamedSize.FontSmall,
                        TargetType = "Label"
                    }.ProvideValue(null) as double? ?? default(double)
                };
                historyLabel.SetDynamicResource(Label.TextColorProperty, "activeText");

                // The OnIdiom value is converted to a View at assignment, based on the current
                // device idiom. Only one of the two layouts ends up in the cell, even though both
                // the grid and the stack are built on every run.
                return new ViewCell
                {
                    View = new OnIdiom<View>
                    {
                        Default = grid,
                        Phone = new StackLayout
                        {
                            HorizontalOptions = LayoutOptions.CenterAndExpand,
                            Orientation = StackOrientation.Horizontal,
                            Children =
                            {
                                historyLabel
                            }
                        }
                    }
                };
            });
        }
    }
}
