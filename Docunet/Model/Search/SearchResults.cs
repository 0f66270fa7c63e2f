using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Docunet.Model.Documents;
using Docunet.Services.Extras;
using Dordetro.Core.Model.ListView;
using Prism.Mvvm;

namespace Docunet.Model.Search
{
    /// <summary>
    /// The results of the last full-text search: one group of hits per document, the same hits as
    /// one flat list (what the search list shows, with the synthetic "More"/"Less" rows), and the
    /// selected hit.
    /// </summary>
    public class SearchResults : BindableBase
    {
        private ObservableCollection<CollapsibleGroup<IDocument, MarshalledSearchResult>> searchResultsData = new ObservableCollection<CollapsibleGroup<IDocument, MarshalledSearchResult>>();
        private ObservableCollection<MarshalledSearchResult> flattenedSearchResultsData = new ObservableCollection<MarshalledSearchResult>();
        private MarshalledSearchResult selectedTableItem;

        public string DocumentSearchString { get; set; }
        public int SelectedFilter { get; set; }
        public bool ExactPhrase { get; set; }
        public bool TitlesOnly { get; set; }

        public MarshalledSearchResult SelectedTableItem
        {
            get => selectedTableItem;
            set
            {
                SetProperty(ref selectedTableItem, value);
                RaisePropertyChanged(nameof(GetSelectedItemIndex));
            }
        }

        public ObservableCollection<CollapsibleGroup<IDocument, MarshalledSearchResult>> SearchResultsData
        {
            get => searchResultsData;
            set => SetProperty(ref searchResultsData, value ?? new ObservableCollection<CollapsibleGroup<IDocument, MarshalledSearchResult>>());
        }

        public ObservableCollection<MarshalledSearchResult> FlattenedSearchResultsData
        {
            get => flattenedSearchResultsData;
            private set
            {
                SetProperty(ref flattenedSearchResultsData, value);
                RaisePropertyChanged(nameof(HasSearchResults));
            }
        }

        public bool HasSearchResults => FlattenedSearchResultsData.Count > 0;

        /// <summary>
        /// The selected hit's place in the flat list, or -1.
        /// </summary>
        public int GetSelectedItemIndex => SelectedTableItem == null ? -1 : FlattenedSearchResultsData.IndexOf(SelectedTableItem);

        /// <summary>
        /// Rebuilds the flat list from the groups, in group order.
        /// </summary>
        public Task FlattenSearchResultsData()
        {
            FlattenedSearchResultsData = new ObservableCollection<MarshalledSearchResult>(SearchResultsData.SelectMany(group => group));
            return Task.CompletedTask;
        }

        /// <summary>
        /// The hits shown for a document, not counting the "More"/"Less" rows.
        /// </summary>
        public int GetDisplayedCount(IDocument document) => Hits(document).Count();

        /// <summary>
        /// Replaces the document's group (after "More" or "Less") and rebuilds the flat list.
        /// </summary>
        public void UpdateGroupResults(IDocument document, CollapsibleGroup<IDocument, MarshalledSearchResult> groupResults)
        {
            var index = SearchResultsData.ToList().FindIndex(group => Equals(group.Key, document));
            if (index >= 0)
            {
                SearchResultsData[index] = groupResults;
            }
            else
            {
                SearchResultsData.Add(groupResults);
            }
            FlattenSearchResultsData();
        }

        /// <summary>
        /// Moves the selection to the hit at this contents anchor and page, within the selected
        /// hit's document. sameItem: the selection already was that hit; moreResults: the document
        /// has a hit after the (new) selection.
        /// </summary>
        public (bool sameItem, bool moreResults) UpdateSearchSelectionToAnchor(string anchor, int pageSequence)
        {
            if (SelectedTableItem == null)
            {
                return (false, false);
            }
            var hits = Hits(SelectedTableItem.ReferencedDocument).ToList();
            var found = hits.FirstOrDefault(h => h.TableOfContentsIdentifier == anchor && h.PageSequence == pageSequence);
            var sameItem = found == null || found.Equals(SelectedTableItem);
            if (!sameItem)
            {
                SelectedTableItem = found;
            }
            return (sameItem, hits.IndexOf(SelectedTableItem) < hits.Count - 1);
        }

        public MarshalledSearchResult GetFirstResultForSequence(int pageSequence) => SelectedDocumentHits().FirstOrDefault(h => h.PageSequence == pageSequence);

        public MarshalledSearchResult GetLastResultForSequence(int pageSequence) => SelectedDocumentHits().LastOrDefault(h => h.PageSequence == pageSequence);

        /// <summary>
        /// The hit after the selected one in the same document, or null at its last hit.
        /// </summary>
        public MarshalledSearchResult GetNextSearchResult()
        {
            var hits = SelectedDocumentHits().ToList();
            var index = hits.IndexOf(SelectedTableItem);
            return index >= 0 && index + 1 < hits.Count ? hits[index + 1] : null;
        }

        /// <summary>
        /// The hit before the selected one in the same document, or null at its first hit.
        /// </summary>
        public MarshalledSearchResult GetPreviousSearchResult()
        {
            var hits = SelectedDocumentHits().ToList();
            var index = hits.IndexOf(SelectedTableItem);
            return index > 0 ? hits[index - 1] : null;
        }

        private IEnumerable<MarshalledSearchResult> SelectedDocumentHits() => SelectedTableItem == null ? Enumerable.Empty<MarshalledSearchResult>() : Hits(SelectedTableItem.ReferencedDocument);

        private IEnumerable<MarshalledSearchResult> Hits(IDocument document) =>
            FlattenedSearchResultsData.Where(h => !h.HasMore && !h.HasLess && Equals(h.ReferencedDocument, document));
    }
}
