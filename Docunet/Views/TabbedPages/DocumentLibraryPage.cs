/*
 * Nested in the document library page, this comparer orders Syncfusion group results by the
 * SortKey of the DocumentGroup that each group uses as its key.
 */
namespace Docunet.Views.TabbedPages {
    public partial class DocumentLibraryPage : global::Xamarin.Forms.ContentPage, global::Docunet.Behaviours.IActiveAware, global::Prism.Navigation.IDestructible {
        /// <summary>
        /// Helper class to Sort the Document Libarary
        /// </summary>
        public class DocumentGroupComparer : System.Collections.Generic.IComparer<global::Syncfusion.DataSource.Extensions.GroupResult> {
            // Sort based on the SortKey property
            public int Compare(global::Syncfusion.DataSource.Extensions.GroupResult x, global::Syncfusion.DataSource.Extensions.GroupResult y) {
                // Both keys must be DocumentGroup instances: otherwise the cast yields null and
                // reading SortKey throws.
                Docunet.Model.Documents.DocumentGroup a = (x.Key as Docunet.Model.Documents.DocumentGroup);
                Docunet.Model.Documents.DocumentGroup b = (y.Key as Docunet.Model.Documents.DocumentGroup);
                // A negative result places x first, so groups come in ascending SortKey order.
                return a.SortKey.CompareTo(b.SortKey);
            }
        }
    }
}
