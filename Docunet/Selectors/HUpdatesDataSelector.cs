using Docunet.Model.Documents;
using Syncfusion.TreeView.Engine;
using Xamarin.Forms;

namespace Docunet.Selectors
{
    /// <summary>
    /// Picks the row template of the hierarchical update and install trees: groups
    /// (IHGroupResponse) get UpdateGroupTemplate, documents get UpdateItemTemplate.
    /// </summary>
    public class HUpdatesDataSelector : DataTemplateSelector
    {
        public DataTemplate UpdateGroupTemplate { get; set; }

        public DataTemplate UpdateItemTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // A tree may hand over its node rather than the node's data item.
            if (item is TreeViewNode node)
            {
                item = node.Content;
            }
            return item is IHGroupResponse && !(item is IDocumentResponse) ? UpdateGroupTemplate : UpdateItemTemplate;
        }
    }
}
