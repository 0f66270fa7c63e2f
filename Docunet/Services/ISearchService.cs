/*
 * Defines searching: a search over documents yields results grouped by document in collapsible
 * groups, a single-document search yields one such group, and highlighting marks matches in a
 * page's HTML. IsSearchActive and SearchResults are settable shared state, and InitSearchAsync
 * prepares searching asynchronously.
 */
using Docunet.Model.Documents;
using Docunet.Model.Search;
using Docunet.Services.Extras;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Dordetro.Core.Model.ListView;

namespace Docunet.Services
{
    public interface ISearchService
    {
        bool IsSearchActive { get; set; }
        SearchResults SearchResults { get; set; }

        /// <summary>
        /// The filter is an integer choice, while exactPhrase and titlesOnly are flags passed
        /// through to the search.
        /// </summary>
        Task<ObservableCollection<CollapsibleGroup<IDocument, MarshalledSearchResult>>> PerformSearchAsync(IDocument document,
                                                                                                            string documentSearchString,
                                                                                                            int selectedFilter,
                                                                                                            bool exactPhrase,
                                                                                                            bool titlesOnly);

        /// <summary>
        /// Takes the same inputs as PerformSearchAsync plus nResults, and yields the group for this
        /// one document.
        /// </summary>
        Task<CollapsibleGroup<IDocument, MarshalledSearchResult>> SearchDocumentAsync(IDocument document,
                                                                                      string documentSearchString,
                                                                                      int selectedFilter,
                                                                                      bool exactPhrase,
                                                                                      bool titlesOnly,
                                                                                      int nResults);

        /// <summary>
        /// Both overloads take page HTML and a page index and return a string; this one takes the
        /// chosen hit, the other the whole document.
        /// </summary>
        string HighlightSearchText(string html, MarshalledSearchResult searchResult, string documentSearchString, bool exactPhrase, long pageIndex);

        string HighlightSearchText(string html, IDocument document, string documentSearchString, bool exactPhrase, long pageIndex);

        Task InitSearchAsync();
    }
}
