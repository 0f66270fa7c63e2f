using Docunet.Services.Extras;
using Xamarin.Forms;

namespace Docunet.Selectors
{
    /// <summary>
    /// Picks the row template of the search results: the "show more" and "show less" rows the
    /// search service appends to a document's results, otherwise the result row (its UWP form on
    /// UWP).
    /// </summary>
    public class SearchTemplateSelector : DataTemplateSelector
    {
        public DataTemplate SearchItemTemplate { get; set; }

        public DataTemplate SearchItemTemplateUWP { get; set; }

        public DataTemplate SearchMoreTemplate { get; set; }

        public DataTemplate SearchLessTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (item is MarshalledSearchResult result)
            {
                if (result.HasMore)
                {
                    return SearchMoreTemplate;
                }
                if (result.HasLess)
                {
                    return SearchLessTemplate;
                }
            }
            return Device.RuntimePlatform == Device.UWP && SearchItemTemplateUWP != null ? SearchItemTemplateUWP : SearchItemTemplate;
        }
    }
}
