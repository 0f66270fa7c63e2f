/*
 * Builds in code the visual tree for one row of the annotations list and returns it as the row
 * template. A root grid holds a separator and a content grid with five columns and four rows. Row
 * content binds to properties of the row's own item, such as Active, Category, AnnotationTitle,
 * TruncatedQuote and ShowErrorStatus. Commands and edit-mode flags bind to the page's
 * BindingContext through DocunetPageContainer. Converters are looked up by FindTemplateResource,
 * checking the page's resources before the application's, and fixed font sizes come from
 * GetLabelNamedSize. DocunetPageContainer and AnnotationResultsDataControl are read when the row
 * is built, so their values at that moment are what the row keeps.
 */
#pragma warning disable
namespace Docunet.Views.TabbedPages
{
	using Docunet.Views.Custom;
	using Prism.Behaviors;
	using Syncfusion.ListView.XForms;
	using Dordetro.Core.Effects;
	using Dordetro.Core.Extensions;
	using Dordetro.Core.Utilities.Fonts;
	using Xamarin.Forms;
	using Xamarin.Forms.Xaml;

	public partial class AnnotationsPage : global::Xamarin.Forms.ContentPage, global::Docunet.Behaviours.IActiveAware, global::Prism.Navigation.IDestructible
	{
		private object LoadAnnotationItemTemplate()
		{
			var root = new Grid
			{
				StyleId = "AnnotationItemTemplateUWP",
				WidthRequest = 300d
			};

			// The root grid has no row or column definitions, so the separator and the content
			// grid share one cell. The separator is only seen as a one-unit line where the content
			// grid's bottom margin of 1 leaves it uncovered.
			var separator = new BoxView();
			separator.SetDynamicResource(VisualElement.BackgroundColorProperty, "separator");
			root.Children.Add(separator);

			var content = new Grid
			{
				Margin = new Thickness(0d, 0d, 0d, 1d),
				RowSpacing = 5d,
				WidthRequest = 300d
			};
			content.SetDynamicResource(VisualElement.BackgroundColorProperty, "webviewBackground");
			// There are four auto-height rows: category, title, quote, and error status.
			content.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			content.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			content.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			content.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			// Column 0 holds the delete icon and column 4 the drag handle, both auto width. The
			// three star columns are always spanned together by the text rows, so the text takes
			// all the width left between the icons.
			content.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
			content.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			content.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			content.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			content.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

			// Highlight behind the active annotation
			var activeBackground = new BoxView();
			// The highlight spans all 4 rows and 5 columns and is added first, so every later
			// child draws over it. It appears only while the item's Active is true.
			Grid.SetRow(activeBackground, 0);
			Grid.SetRowSpan(activeBackground, 4);
			Grid.SetColumn(activeBackground, 0);
			Grid.SetColumnSpan(activeBackground, 5);
			activeBackground.SetDynamicResource(VisualElement.BackgroundColorProperty, "activeBackground");
			activeBackground.SetBinding(VisualElement.IsVisibleProperty, new Binding("Active"));
			content.Children.Add(activeBackground);

			// Category image and text
			var categoryLayout = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			Grid.SetRow(categoryLayout, 0);
			Grid.SetColumn(categoryLayout, 1);
			Grid.SetColumnSpan(categoryLayout, 3);

			var categoryImage = new Image { WidthRequest = 25d };
			// Hiding the image when Category.HasImage is false lets the label move left instead of
			// leaving an empty 25-unit gap.
			categoryImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("Category.HasImage"));
			categoryImage.SetBinding(Image.SourceProperty, new Binding("Category.Image"));
			categoryLayout.Children.Add(categoryImage);

			var categoryLabel = new Label
			{
				Margin = new Thickness(5d, 5d, 5d, 5d),
				HorizontalOptions = LayoutOptions.Start,
				InputTransparent = true,
				LineBreakMode = LineBreakMode.WordWrap,
				VerticalTextAlignment = TextAlignment.Center
			};
			categoryLabel.SetBinding(VisualElement.BackgroundColorProperty, new Binding("Category.BackgroundColor"));
			// The font size comes from the item's TextScaleFactor through the same converter used
			// by the title and quote labels, so all three scale together.
			categoryLabel.SetBinding(Label.FontSizeProperty, new Binding("TextScaleFactor", converter: (IValueConverter)FindTemplateResource("TitleTextSizeConverter")));
			categoryLabel.SetBinding(Label.TextProperty, new Binding("Text", converter: (IValueConverter)FindTemplateResource("AnnotationTitleConverter")));
			categoryLabel.SetBinding(Label.TextColorProperty, new Binding("Category.TextColor"));
			categoryLayout.Children.Add(categoryLabel);
			content.Children.Add(categoryLayout);

			// Annotation title
			var titleLabel = new Label
			{
				Margin = new Thickness(5d, 0d, 5d, 0d),
				HorizontalOptions = LayoutOptions.StartAndExpand,
				InputTransparent = true,
				VerticalOptions = LayoutOptions.FillAndExpand,
				VerticalTextAlignment = TextAlignment.Center
			};
			Grid.SetRow(titleLabel, 1);
			Grid.SetColumn(titleLabel, 1);
			Grid.SetColumnSpan(titleLabel, 3);
			titleLabel.SetBinding(Label.FontSizeProperty, new Binding("TextScaleFactor", converter: (IValueConverter)FindTemplateResource("TitleTextSizeConverter")));
			// The line-break mode is bound rather than fixed, so each item decides whether its
			// title wraps or is cut.
			titleLabel.SetBinding(Label.LineBreakModeProperty, new Binding("AnnotationTitleLineBreak"));
			titleLabel.SetBinding(Label.TextProperty, new Binding("AnnotationTitle"));
			titleLabel.SetDynamicResource(Label.TextColorProperty, "activeText");
			content.Children.Add(titleLabel);

			// Quote, shown for the active annotation
			var quoteLabel = new Label
			{
				StyleId = "AnnotationsQuoteLabel",
				Margin = new Thickness(20d, 0d, 5d, 0d),
				FontAttributes = FontAttributes.Italic,
				InputTransparent = true,
				LineBreakMode = LineBreakMode.WordWrap,
				VerticalTextAlignment = TextAlignment.Center
			};
			Grid.SetRow(quoteLabel, 2);
			Grid.SetColumn(quoteLabel, 1);
			Grid.SetColumnSpan(quoteLabel, 3);
			quoteLabel.SetBinding(Label.FontSizeProperty, new Binding("TextScaleFactor", converter: (IValueConverter)FindTemplateResource("TitleTextSizeConverter")));
			// This uses the same Active flag as the highlight, so the quote shows only on the
			// highlighted row.
			quoteLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Active"));
			quoteLabel.SetBinding(Label.TextProperty, new Binding("TruncatedQuote"));
			quoteLabel.SetDynamicResource(Label.TextColorProperty, "activeText");
			content.Children.Add(quoteLabel);

			// Error status with repair action
			var errorGrid = new Grid
			{
				Margin = new Thickness(0d),
				Padding = new Thickness(0d)
			};
			Grid.SetRow(errorGrid, 3);
			Grid.SetColumn(errorGrid, 1);
			Grid.SetColumnSpan(errorGrid, 3);
			// The whole error row collapses unless ShowErrorStatus is true.
			errorGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowErrorStatus"));

			var errorLayout = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Spacing = 5d
			};

			var warningImage = new Image
			{
				Aspect = Aspect.AspectFit,
				HeightRequest = 18d
			};
			warningImage.SetBinding(Image.SourceProperty, new Binding("WarningImage"));
			errorLayout.Children.Add(warningImage);

			var errorLabel = new Label
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				LineBreakMode = LineBreakMode.WordWrap,
				VerticalTextAlignment = TextAlignment.Center
			};
			errorLabel.SetBinding(Label.TextProperty, new Binding("Status.ErrorMessage"));
			errorLabel.SetDynamicResource(Label.TextColorProperty, "activeText");
			// The cast value 6 selects a named size, which GetLabelNamedSize turns into a number.
			errorLabel.FontSize = GetLabelNamedSize((DordetroNamedSize)6);
			errorLayout.Children.Add(errorLabel);
			errorGrid.Children.Add(errorLayout);

			// The repair area is added after the warning layout in the same cell, so it lies on
			// top of the icon and message and takes taps anywhere on them. It passes the whole
			// item (".") to OnRepairAnnotationsSelectedCommand on the page's context.
			var repairArea = new BoxView { Margin = new Thickness(0d) };
			var repairTap = new TapGestureRecognizer();
			repairTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.OnRepairAnnotationsSelectedCommand", source: DocunetPageContainer));
			repairTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
			repairArea.GestureRecognizers.Add(repairTap);
			repairArea.Effects.Add(new HandEffect());
			errorGrid.Children.Add(repairArea);
			content.Children.Add(errorGrid);

			// Delete icon in edit mode
			var editImage = new Image
			{
				Margin = new Thickness(5d, 5d, 0d, 5d),
				WidthRequest = 25d
			};
			Grid.SetRow(editImage, 0);
			Grid.SetRowSpan(editImage, 4);
			Grid.SetColumn(editImage, 0);
			// This is bound to the same ShowAnnotationEdit flag as the drag handle, so the delete
			// icon and the handle appear and hide together.
			editImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.ShowAnnotationEdit", source: DocunetPageContainer));
			editImage.SetBinding(Image.SourceProperty, new Binding("SelectedImage"));
			var deleteTap = new TapGestureRecognizer();
			deleteTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.AnnotationForDeleteCommand", source: DocunetPageContainer));
			// Only the item's Id is passed here. The other row commands receive the whole item.
			deleteTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("Id"));
			editImage.GestureRecognizers.Add(deleteTap);
			content.Children.Add(editImage);

			// Drag handle in edit mode
			var dragIndicator = new DragIndicatorView
			{
				ListView = AnnotationResultsDataControl,
				VerticalOptions = LayoutOptions.Center
			};
			Grid.SetRow(dragIndicator, 0);
			Grid.SetRowSpan(dragIndicator, 4);
			Grid.SetColumn(dragIndicator, 4);
			dragIndicator.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.ShowAnnotationEdit", source: DocunetPageContainer));

			// The glyph is drawn with the FontAwesome family from FontUtils. Its size comes from
			// named size 10 below.
			var hamburgerText = new Label
			{
				StyleId = "hamburgerText",
				Margin = new Thickness(0d, 0d, 20d, 0d),
				FontFamily = FontUtils.FontAwesome,
				HorizontalTextAlignment = TextAlignment.End,
				IsVisible = true,
				Text = "\uF0C9",
				TextColor = Color.Gray,
				VerticalOptions = LayoutOptions.FillAndExpand,
				VerticalTextAlignment = TextAlignment.Center
			};
			hamburgerText.FontSize = GetLabelNamedSize((DordetroNamedSize)10);
			dragIndicator.Content = hamburgerText;
			content.Children.Add(dragIndicator);

			// Press and hold area
			var contentBackground = new HoldableBoxView { StyleId = "SearchTableContentBackground" };
			Grid.SetRow(contentBackground, 0);
			Grid.SetRowSpan(contentBackground, 3);
			Grid.SetColumn(contentBackground, 1);
			Grid.SetColumnSpan(contentBackground, 3);
			contentBackground.SetBinding(VisualElement.IsEnabledProperty, new Binding("BindingContext.EnableAnnotationClick", source: DocunetPageContainer));

			// A plain tap and the ShortPress event are both routed to OnAnnotationPressedCommand.
			// LongPress goes to OnAnnotationHeldCommand. Each command receives the whole item.
			var pressTap = new TapGestureRecognizer();
			pressTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.OnAnnotationPressedCommand", source: DocunetPageContainer));
			pressTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
			contentBackground.GestureRecognizers.Add(pressTap);

			var longPressBehavior = new EventToCommandBehavior { EventName = "LongPress" };
			longPressBehavior.SetBinding(EventToCommandBehavior.CommandProperty, new Binding("BindingContext.OnAnnotationHeldCommand", source: DocunetPageContainer));
			longPressBehavior.SetBinding(EventToCommandBehavior.CommandParameterProperty, new Binding("."));
			contentBackground.Behaviors.Add(longPressBehavior);

			var shortPressBehavior = new EventToCommandBehavior { EventName = "ShortPress" };
			shortPressBehavior.SetBinding(EventToCommandBehavior.CommandProperty, new Binding("BindingContext.OnAnnotationPressedCommand", source: DocunetPageContainer));
			shortPressBehavior.SetBinding(EventToCommandBehavior.CommandParameterProperty, new Binding("."));
			contentBackground.Behaviors.Add(shortPressBehavior);
			content.Children.Add(contentBackground);

			// The content grid is added after the separator, so it is drawn above it.
			root.Children.Add(content);
			return root;
		}

		/// <summary>
		/// The page's own resources are checked first, skipping them if the dictionary is null.
		/// Otherwise the application's resources are indexed directly with no further fallback.
		/// Callers cast the result to IValueConverter.
		/// </summary>
		private object FindTemplateResource(string key)
		{
			if (Resources != null && Resources.TryGetValue(key, out var value))
			{
				return value;
			}
			return Application.Current.Resources[key];
		}

		/// <summary>
		/// Creates the named-size markup extension in code with TargetType "Label" and calls
		/// ProvideValue with no service provider. The returned object is cast straight to double.
		/// </summary>
		private static double GetLabelNamedSize(DordetroNamedSize namedSize)
		{
			var extension = new CustomNamedSizeExtension
			{
				NamedSize = namedSize,
				TargetType = "Label"
			};
			return (double)((IMarkupExtension)extension).ProvideValue(null);
		}
	}
}
#pragma warning restore
