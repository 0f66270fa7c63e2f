using Syncfusion.XForms.BadgeView;
using Xamarin.Forms;

namespace Docunet.Views.TabbedPages
{
    public partial class DocumentLibraryPage
    {
        /// <summary>
        /// Creates the template for the tag badges shown on a document template grid
        /// </summary>
        /// <param name="documentTemplateGrid">The grid handed to the colour converters as their parameter</param>
        /// <returns>The badge template</returns>
        private DataTemplate CreateTagBadgeTemplate(View documentTemplateGrid)
        {
            // The factory runs once per badge the template creates, so each badge gets its own
            // settings object and bindings; the grid captured here is shared by all of them.
            return new DataTemplate(() =>
            {
                var badgeView = new SfBadgeView
                {
                    Padding = new Thickness(2)
                };

                badgeView.SetBinding(SfBadgeView.BadgeTextProperty, "UpdatedName");

                var badgeSettings = new BadgeSetting
                {
                    BadgeAnimation = BadgeAnimation.None,
                    BadgeType = BadgeType.None,
                    CornerRadius = new Thickness(18),
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 10,
                    StrokeWidth = 1
                };

                // All three colours bind to "Selected" and differ only in converter, so a badge
                // recolours whenever its item's selection changes.
                badgeSettings.SetBinding(BadgeSetting.BackgroundColorProperty,
                    new Binding("Selected", converter: FindConverter("TOCTagBackgroundConverter"), converterParameter: documentTemplateGrid));

                badgeSettings.SetBinding(BadgeSetting.StrokeProperty,
                    new Binding("Selected", converter: FindConverter("TOCTagStrokeConverter"), converterParameter: documentTemplateGrid));

                badgeSettings.SetBinding(BadgeSetting.TextColorProperty,
                    new Binding("Selected", converter: FindConverter("TOCTagTextColorConverter"), converterParameter: documentTemplateGrid));

                badgeView.BadgeSettings = badgeSettings;

                return badgeView;
            });
        }

        /// <summary>
        /// Looks up a converter in the page resources, then in the application resources
        /// </summary>
        /// <param name="key">The resource key</param>
        /// <returns>The converter, or null when it is not found</returns>
        private IValueConverter FindConverter(string key)
        {
            // A key present in the page resources wins over the same key at application level.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value as IValueConverter;

            var appResources = Application.Current?.Resources;

            if (appResources != null && appResources.TryGetValue(key, out value))
                return value as IValueConverter;

            // A null converter leaves the binding passing the raw value through.
            return null;
        }
    }
}
