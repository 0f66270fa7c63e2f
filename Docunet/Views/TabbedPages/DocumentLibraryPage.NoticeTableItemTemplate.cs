/*
 * Builds the row template for notice items in the document library: each row is a grid holding a
 * word-wrapped title label, with a transparent HoldableBoxView stacked over it and a thin
 * separator underneath. The box's tap, long-press and short-press gestures each call a command on
 * the page's view model, passing the row's item. Each row also gets its own name scope.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Events;
using Rg.Plugins.Popup.Extensions;
using Dordetro.Core.Extensions;
using Dordetro.Core.Model;
using Dordetro.Core.Model.DataTransferObjects;
using Dordetro.Core.Model.Persisted.Repository;
using Dordetro.Core.Services;
using Docunet.Views.Custom;


namespace Docunet.Views.TabbedPages
{
	public partial class DocumentLibraryPage : ContentPage, Docunet.Behaviours.IActiveAware, Prism.Navigation.IDestructible
	{
        /// <summary>
        /// Only the factory is stored here. The lambda runs each time the template creates a row,
        /// so Resources and DocumentLibraryGrid are read at that point, not when this method is
        /// called.
        /// </summary>
        void LoadDataTemplate()
		{
			NoticeTemplate = new DataTemplate(() =>
			{
				Grid grid = new Grid() { StyleId = "NoticeTemplateGrid", Margin = new Thickness(0, 0, 0, 1), Padding = new Thickness(3), ColumnSpacing = 0d, RowSpacing = 0d };
				// The row background follows the item's Active value, passed through a converter
				// from the page resources.
				grid.SetBinding(VisualElement.BackgroundColorProperty, new Binding("Active", converter: (IValueConverter)Resources["TOCHeaderBackgroundConverter"]));
				grid.RowDefinitions.Add(new RowDefinition() { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") });
				// A single fixed 300-unit column, so the title wraps within that width.
				grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("300") });

				var docContent = new Label
				{
					LineBreakMode = LineBreakMode.WordWrap,
                    VerticalTextAlignment = (TextAlignment)new TextAlignmentConverter().ConvertFromInvariantString("Center")
				};
				Grid.SetRow(docContent, 0);
				Grid.SetColumn(docContent, 0);
				// Font size is derived from the item's TextScaleFactor through a converter.
				docContent.SetBinding(Label.FontSizeProperty, new Binding("TextScaleFactor", converter: (IValueConverter)Resources["TitleTextSizeConverter"]));
				docContent.SetBinding(Label.TextProperty, nameof(NoticeTableItem.TableTitle));
				docContent.SetDynamicResource(Label.TextColorProperty, "activeText");

				grid.Children.Add(docContent);

				var gestureBox = new HoldableBoxView { StyleId = "NoticeBackground" };
				Grid.SetRow(gestureBox, 0);
				Grid.SetColumn(gestureBox, 0);
				//Short Press
				var tapGesture = new TapGestureRecognizer();
				// Inside a row the binding context is the item, so the command bindings use
				// DocumentLibraryGrid as source to reach the page's view model. Binding(".")
				// passes the item itself as the parameter.
				tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.DisplayNoticesAndRevisions", source: DocumentLibraryGrid));
				tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
				gestureBox.GestureRecognizers.Add(tapGesture);

				//Long Press

				var longPressBehavior = new Prism.Behaviors.EventToCommandBehavior();
				longPressBehavior.SetBinding(Prism.Behaviors.EventToCommandBehavior.CommandProperty, new Binding("BindingContext.HoldToDisplayNoticesAndRevisions", source: DocumentLibraryGrid));
				longPressBehavior.SetBinding(Prism.Behaviors.EventToCommandBehavior.CommandParameterProperty, new Binding("."));
				// The behavior finds the event on the box by this name, so it must match an event
				// that HoldableBoxView raises.
				longPressBehavior.EventName = "LongPress";
				gestureBox.Behaviors.Add(longPressBehavior);

				// Short Press
				var shortPressBehavior = new Prism.Behaviors.EventToCommandBehavior();
				shortPressBehavior.SetBinding(Prism.Behaviors.EventToCommandBehavior.CommandProperty, new Binding("BindingContext.ShortPressNoticesAndRevisions", source: DocumentLibraryGrid));
				shortPressBehavior.SetBinding(Prism.Behaviors.EventToCommandBehavior.CommandParameterProperty, new Binding("."));
				shortPressBehavior.EventName = "ShortPress";
				gestureBox.Behaviors.Add(shortPressBehavior);

				// The box is added after the label in the same cell, so it sits above the text and
				// receives the touches.
				grid.Children.Add(gestureBox);

				var separator = new BoxView() { HeightRequest = 1d, HorizontalOptions = LayoutOptions.Fill, Opacity = 0.5, VerticalOptions = LayoutOptions.End };
				separator.SetDynamicResource(VisualElement.BackgroundColorProperty, "activeText");

				var layout = new StackLayout()
				{
					Spacing = 0d,
					Children =
					{
						grid,
						separator
					}
				};

				// Each row gets its own name scope, so the two registered names resolve inside
				// that row and do not clash with other rows.
				var nameScope = new Xamarin.Forms.Internals.NameScope();
				Xamarin.Forms.Internals.NameScope.SetNameScope(layout, nameScope);
				((Xamarin.Forms.Internals.INameScope)nameScope).RegisterName("NoticeTemplateGrid", grid);
				((Xamarin.Forms.Internals.INameScope)nameScope).RegisterName("NoticeBackground", gestureBox);

				return layout;
			});
		}
	}
}
