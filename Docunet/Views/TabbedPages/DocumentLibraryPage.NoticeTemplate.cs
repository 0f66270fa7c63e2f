/*
 * Builds the data template for notice rows in the document library: each row is a stack holding a
 * touch-effect view that wraps a one-cell grid with a word-wrapped title label. Tap and long press
 * bind to two different commands on the binding context of the element named DocumentLibraryGrid,
 * and both pass the row's own item. Background colour and font size come through converters looked
 * up by resource key, and colours come from dynamic resources.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Dordetro.Core.Extensions;

namespace Docunet.Views.TabbedPages
{
	public partial class DocumentLibraryPage : ContentPage, Behaviours.IActiveAware, Prism.Navigation.IDestructible
	{
        DataTemplate CreateNoticeTemplate()
        {
            return new DataTemplate(() =>
            {
                // This runs inside the factory, so the lookup happens each time a row is created;
                // the result becomes the binding source for both commands below.
                var documentLibraryGrid = this.FindByName<object>("DocumentLibraryGrid");

                var stacklayout = new StackLayout { Spacing = 0 };

                var effectview = new Syncfusion.XForms.EffectsView.SfEffectsView 
                {
                    Padding = new Thickness(0, 8),
                    AutoResetEffect = Syncfusion.XForms.EffectsView.AutoResetEffects.None
                };
                Grid.SetRow(effectview, 0);
                Grid.SetColumn(effectview, 0);
                // The row background follows the item's Active value through the converter, so the
                // active entry is highlighted.
                effectview.SetBinding(Xamarin.Forms.VisualElement.BackgroundColorProperty, new Binding("Active", BindingMode.Default, (IValueConverter)FindStaticResource("TOCActiveItemBackgroundConverter")));
                effectview.CornerRadius = new Thickness(0, 4, 4, 4);
                effectview.LongPressEffects = Syncfusion.XForms.EffectsView.SfEffects.Scale;
                // A long press runs HoldToDisplayNoticesAndRevisions, which is a different command
                // from the one the tap runs.
                effectview.SetBinding(Syncfusion.XForms.EffectsView.SfEffectsView.LongPressedCommandProperty, new Binding("BindingContext.HoldToDisplayNoticesAndRevisions", BindingMode.Default, source: documentLibraryGrid));
                // Path "." binds to the row's data item itself, so the command receives the whole
                // item.
                effectview.SetBinding(Syncfusion.XForms.EffectsView.SfEffectsView.LongPressedCommandParameterProperty, new Binding() { Path = "." });
                effectview.SetDynamicResource(Syncfusion.XForms.EffectsView.SfEffectsView.RippleColorProperty, "activeHighlight");

                var tapGesture = new TapGestureRecognizer();
                // A tap runs DisplayNoticesAndRevisions with the same item as its parameter.
                tapGesture.SetBinding(Xamarin.Forms.TapGestureRecognizer.CommandProperty, new Binding("BindingContext.DisplayNoticesAndRevisions", BindingMode.Default, source: documentLibraryGrid));
                tapGesture.SetBinding(Xamarin.Forms.TapGestureRecognizer.CommandParameterProperty, new Binding() { Path = "." });
                effectview.GestureRecognizers.Add(tapGesture);

                var innerGrid = new Grid { StyleId = "NoticeTemplateGrid" };
                innerGrid.Margin = new Thickness(0, 0, 0, 1);
                innerGrid.Padding = new Thickness(3, 3, 3, 3);
                innerGrid.ColumnSpacing = 0;
                innerGrid.RowSpacing = 0;
                innerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                // The single column has a fixed width of 300, so long titles wrap inside it.
                innerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(300) });

                var treeViewChapterLabel = new Label();
                Grid.SetRow(treeViewChapterLabel, 0);
                Grid.SetColumn(treeViewChapterLabel, 0);
                // Font size is derived from the item's TextScaleFactor through the converter.
                treeViewChapterLabel.SetBinding(Label.FontSizeProperty, new Binding("TextScaleFactor", BindingMode.Default, (IValueConverter)FindStaticResource("TitleTextSizeConverter")));
                treeViewChapterLabel.LineBreakMode = LineBreakMode.WordWrap;
                treeViewChapterLabel.SetBinding(Label.TextProperty, new Binding("TableTitle", BindingMode.Default, null, null));
                treeViewChapterLabel.SetDynamicResource(Label.TextColorProperty, "activeText");
                treeViewChapterLabel.VerticalTextAlignment = TextAlignment.Center;
                
                innerGrid.Children.Add(treeViewChapterLabel);
                effectview.Content = innerGrid;
                stacklayout.Children.Add(effectview);
                return stacklayout;
            });
        }
	}
}
