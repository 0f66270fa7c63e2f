/*
 * Builds the view cell for one profile row in the settings list: a padded grid that holds an icon,
 * a bold name, a designator line and a delete glyph, with a one-unit separator below them.
 * LoadDataTemplate first resolves the enclosing "LayoutGrid" element through FindReference. It
 * does this so that the icon colour converter and both delete bindings read the page-level binding
 * context instead of the row's. FindReference and FindResource both walk parentValues in order, so
 * that array must be set before LoadDataTemplate runs.
 */
using Dordetro.Core.Extensions;
using Dordetro.Core.Utilities.Fonts;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Docunet.Views.TabbedPages
{
	public partial class SettingsPage : global::Xamarin.Forms.ContentPage, global::Docunet.Behaviours.IActiveAware, global::Prism.Navigation.IDestructible
	{
		private sealed partial class ProfileCellTemplate
		{
			/// <summary>
			/// Enclosing objects searched first to last, where the first match wins; a null array
			/// makes both lookup loops throw NullReferenceException.
			/// </summary>
			internal object[] parentValues;
			internal object LoadDataTemplate()
			{
				// Resolved once and shared by the icon converter parameter and the two delete
				// bindings.
				object layoutGrid = FindReference("LayoutGrid");

				var profileCell = new ViewCell();
				// Each cell gets its own name scope, so registering "ProfileT" for every row never
				// collides across rows.
				INameScope cellScope = new NameScope();
				NameScope.SetNameScope(profileCell, cellScope);

				var profileGrid = new Grid();
				cellScope.RegisterName("ProfileT", profileGrid);
				// StyleId mirrors the registered name only when nothing has set it already.
				if (profileGrid.StyleId == null)
					profileGrid.StyleId = "ProfileT";
				profileGrid.Margin = new Thickness(1, 1, 1, 1);
				profileGrid.Padding = new Thickness(5, 5, 5, 5);
				profileGrid.SetDynamicResource(VisualElement.BackgroundColorProperty, "webviewBackground");
				profileGrid.HorizontalOptions = LayoutOptions.FillAndExpand;
				profileGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
				// Row 0 stretches to hold the content, and row 1 is fixed at one unit to hold the
				// separator.
				profileGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
				profileGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });

				var contentGrid = new Grid();
				Grid.SetRow(contentGrid, 0);
				Grid.SetColumn(contentGrid, 0);
				contentGrid.Margin = new Thickness(5, 0, 0, 5);
				contentGrid.SetDynamicResource(VisualElement.BackgroundColorProperty, "webviewBackground");
				contentGrid.ColumnSpacing = 0d;
				contentGrid.HorizontalOptions = LayoutOptions.FillAndExpand;
				contentGrid.RowSpacing = 0d;
				contentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
				contentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
				contentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
				// The 1:4:1 star ratio splits width between icon, text and delete columns; for
				// example, 300 units of width gives 50, 200 and 50.
				contentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) });
				contentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

				var userIconLabel = new Label();
				Grid.SetRow(userIconLabel, 0);
				Grid.SetRowSpan(userIconLabel, 2);
				Grid.SetColumn(userIconLabel, 0);
				userIconLabel.FontFamily = FontUtils.FontAwesome;
				userIconLabel.HorizontalTextAlignment = TextAlignment.Center;
				userIconLabel.Text = "";
				// Text colour comes from the converter, which receives the row's DeviceID and the
				// page grid as its parameter.
				userIconLabel.SetBinding(Label.TextColorProperty, new Binding("DeviceID", converter: FindResource("CurrentUserConverterPCL") as IValueConverter, converterParameter: layoutGrid));
				userIconLabel.VerticalTextAlignment = TextAlignment.Center;
				userIconLabel.FontSize = NamedFontSize(DordetroNamedSize.Small);
				contentGrid.Children.Add(userIconLabel);

				var nameLabel = new Label();
				Grid.SetRow(nameLabel, 0);
				Grid.SetColumn(nameLabel, 1);
				nameLabel.FontAttributes = FontAttributes.Bold;
				nameLabel.HorizontalOptions = LayoutOptions.FillAndExpand;
				nameLabel.HorizontalTextAlignment = TextAlignment.Center;
				nameLabel.LineBreakMode = LineBreakMode.WordWrap;
				nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
				nameLabel.SetDynamicResource(Label.TextColorProperty, "activeText");
				nameLabel.VerticalTextAlignment = TextAlignment.Center;
				nameLabel.FontSize = NamedFontSize(DordetroNamedSize.ExtraSmall);
				contentGrid.Children.Add(nameLabel);

				var designatorLabel = new Label();
				Grid.SetRow(designatorLabel, 1);
				Grid.SetColumn(designatorLabel, 1);
				designatorLabel.HorizontalOptions = LayoutOptions.FillAndExpand;
				designatorLabel.HorizontalTextAlignment = TextAlignment.Center;
				designatorLabel.LineBreakMode = LineBreakMode.WordWrap;
				// The format wraps the value, so a Designator of 42 shows "Customer ID: 42".
				designatorLabel.SetBinding(Label.TextProperty, new Binding("Designator", stringFormat: "Customer ID: {0}"));
				designatorLabel.SetDynamicResource(Label.TextColorProperty, "activeText");
				designatorLabel.VerticalTextAlignment = TextAlignment.Center;
				designatorLabel.FontSize = NamedFontSize(DordetroNamedSize.Micro);
				contentGrid.Children.Add(designatorLabel);

				var deleteLabel = new Label();
				Grid.SetRow(deleteLabel, 0);
				Grid.SetRowSpan(deleteLabel, 2);
				Grid.SetColumn(deleteLabel, 2);
				deleteLabel.FontFamily = FontUtils.FontAwesome;
				deleteLabel.HorizontalTextAlignment = TextAlignment.Center;
				// Visibility follows the page-level context, so every row shows or hides its
				// delete glyph together.
				deleteLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.CanDelete", source: layoutGrid));
				deleteLabel.Text = "";
				deleteLabel.SetDynamicResource(Label.TextColorProperty, "activeText");
				deleteLabel.VerticalTextAlignment = TextAlignment.Center;
				deleteLabel.FontSize = NamedFontSize(DordetroNamedSize.Small);

				var deleteTap = new TapGestureRecognizer();
				deleteTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.DeleteProfileCommand", source: layoutGrid));
				// The parameter is the row grid's inherited binding context, so the page command
				// receives the profile item for the tapped row.
				deleteTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("BindingContext", source: profileGrid));
				deleteLabel.GestureRecognizers.Add(deleteTap);
				contentGrid.Children.Add(deleteLabel);

				profileGrid.Children.Add(contentGrid);

				var separator = new BoxView();
				Grid.SetRow(separator, 1);
				Grid.SetColumn(separator, 0);
				separator.SetDynamicResource(VisualElement.BackgroundColorProperty, "separator");
				// Height 1 matches the fixed height of row 1, making the separator a thin line
				// under the content.
				separator.HeightRequest = 1d;
				profileGrid.Children.Add(separator);

				profileCell.View = profileGrid;
				return profileCell;
			}

			/// <summary>
			/// Takes the name scope from each BindableObject in parentValues, skipping other
			/// entries, and returns the first non-null FindByName result, or null if none matches.
			/// </summary>
			private object FindReference(string name)
			{
				foreach (var parent in parentValues)
				{
					var scope = parent is BindableObject bindable ? NameScope.GetNameScope(bindable) : null;
					var found = scope?.FindByName(name);
					if (found != null)
						return found;
				}
				return null;
			}

			private object FindResource(string key)
			{
				foreach (var parent in parentValues)
				{
					// Entries that are not VisualElements, or that have no resources, are skipped.
					if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value))
						return value;
				}
				// Application-wide resources are consulted only after every parent misses; null is
				// returned when neither has the key.
				if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var applicationValue))
					return applicationValue;
				return null;
			}

			private static double NamedFontSize(DordetroNamedSize namedSize)
			{
				IMarkupExtension sizeExtension = new CustomNamedSizeExtension { NamedSize = namedSize, TargetType = "Label" };
				// The extension gets a Label target and a null service provider, and its result is
				// unboxed directly, so a non-double value throws InvalidCastException.
				return (double)sizeExtension.ProvideValue(null);
			}
		}
	}
}
