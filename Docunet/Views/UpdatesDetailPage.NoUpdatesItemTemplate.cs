/*
 * Builds in code the grid shown in place of an updates list when there are none. It has a shaded
 * background, a centered green label and, on phones, a tap area that runs ShowMasterCommand.
 * Column width, font size and the command bind through the binding context of
 * page.DetailContainer. Visibility and label text bind to the item's own context.
 */
using Prism.Navigation;
using Xamarin.Forms;

namespace Docunet.Views
{
	public partial class UpdatesDetailPage : ContentPage, IDestructible
	{
		private sealed class NoUpdatesItemTemplate
		{
			private readonly UpdatesDetailPage page;

			public NoUpdatesItemTemplate(UpdatesDetailPage page)
			{
				this.page = page;
			}

			internal object LoadDataTemplate()
			{
				var layout = new Grid
				{
					StyleId = "NoUpdatesItemLayout"
				};
				// Binds to the item's own binding context, so each instance hides itself through
				// its "Visible" value.
				layout.SetBinding(VisualElement.IsVisibleProperty, new Binding("Visible"));

				var column = new ColumnDefinition();
				column.SetBinding(ColumnDefinition.WidthProperty,
					new Binding("BindingContext.TableColumnWidth", source: page.DetailContainer));
				layout.ColumnDefinitions.Add(column);

				var background = new BoxView();
				background.SetDynamicResource(VisualElement.BackgroundColorProperty, "inactiveBackground");
				layout.Children.Add(background);

				var label = new Label
				{
					Margin = new Thickness(0, 0, 0, 1),
					HorizontalTextAlignment = TextAlignment.Center,
					TextColor = Color.Green,
					VerticalTextAlignment = TextAlignment.Center
				};
				label.SetBinding(Label.FontSizeProperty,
					new Binding("BindingContext.TextScaleFactor",
						converter: (IValueConverter)FindResource("TitleTextSizeConverter"),
						source: page.DetailContainer));
				// The source is the layout itself, so the converter receives the whole item, with
				// "Updates" as its parameter.
				label.SetBinding(Label.TextProperty,
					new Binding("BindingContext",
						converter: (IValueConverter)FindResource("MandatoryBoolToStringConverter"),
						converterParameter: "Updates",
						source: layout));
				layout.Children.Add(label);

				var tapArea = new BoxView
				{
					IsVisible = Device.Idiom == TargetIdiom.Phone
				};
				var tapGesture = new TapGestureRecognizer();
				tapGesture.SetBinding(TapGestureRecognizer.CommandProperty,
					new Binding("BindingContext.ShowMasterCommand", source: page.DetailContainer));
				tapArea.GestureRecognizers.Add(tapGesture);
				layout.Children.Add(tapArea);

				return layout;
			}

			private object FindResource(string key)
			{
				// A resource with this key on the page takes precedence over the application-level
				// one.
				if (page.Resources != null && page.Resources.TryGetValue(key, out var value))
				{
					return value;
				}

				return Application.Current.Resources[key];
			}
		}
	}
}
