/*
 * Builds the chip template for a filter list and finds its converters in resources. Each chip
 * binds its colour, icon, checked state, visibility and label to the item's IsChecked,
 * IsChipVisible and Name properties.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Docunet.Behaviours;
using Prism.Navigation;
using Syncfusion.XForms.Buttons;
using Dordetro.Core.Extensions;
using Dordetro.Core.Utilities.Fonts;
namespace Docunet.Views.TabbedPages
{
	public partial class DocumentLibraryPage : ContentPage, IActiveAware, IDestructible
	{
		private Button btnTheme;
		private Button btnUpdate;
		private Button btnExport;
		private Button btnFilter;
		private DataTemplate CreateFilterChipTemplate()
		{
			// The factory runs once per item, so each item gets its own chip.
			return new DataTemplate(() =>
			{
				var filterChip = new SfChip { StyleId = "FilterChip" };
				// The chip itself is the converter parameter, so the converter gets the control
				// along with IsChecked.
				filterChip.SetBinding(SfButton.BackgroundColorProperty, new Binding("IsChecked",
					converter: (IValueConverter)FindStaticResource("ChipBackgroundConverter"),
					converterParameter: filterChip));
				filterChip.SetValue(SfButton.BorderWidthProperty, 0d);
				filterChip.SetValue(SfButton.FontFamilyProperty, FontUtils.FontAwesome);
				filterChip.SetBinding(SfButton.ImageSourceProperty, new Binding("IsChecked",
					converter: (IValueConverter)FindStaticResource("ChipSelectedImageConverter"),
					converterParameter: filterChip));
				filterChip.SetValue(SfButton.ImageWidthProperty, 30);
				filterChip.SetBinding(SfButton.IsCheckedProperty, new Binding("IsChecked"));
				filterChip.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsChipVisible"));
				filterChip.SetValue(VisualElement.MinimumWidthRequestProperty, 48d);
				filterChip.SetValue(SfButton.ShowIconProperty, true);
				filterChip.SetBinding(SfButton.TextProperty, new Binding("Name"));
				// A dynamic resource, unlike the converter lookups, follows later replacement of
				// "activeButtonText".
				filterChip.SetDynamicResource(SfButton.TextColorProperty, "activeButtonText");
				return filterChip;
			});
		}

		private object FindStaticResource(string key)
		{
			// Page resources win over application resources for the same key. When neither has the
			// key, null is returned and the casts above yield a null converter.
			if (Resources != null && Resources.TryGetValue(key, out var value))
				return value;
			if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
				return value;
			return null;
		}
	}
}
