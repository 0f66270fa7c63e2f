/*
 * Runs full-text search over documents through a native search library reached via ISearch, and
 * marks matched terms in page HTML. InitSearchAsync must run first: it prepares the library, which
 * on Android means placing an ICU data file on disk, and sets the initialised flag that every
 * search entry point checks. A search filters the documents, turns the user text into a native
 * query for each document's locale, and runs one native search per document's full-text SQLite
 * file on a worker thread. It then copies each returned linked list into a collapsible group keyed
 * by that document. Native buffers and results are released in finally blocks, either with
 * Marshal.FreeHGlobal or with the library's own free functions.
 */
using Syncfusion.XForms.TreeView;
using System;
using Xamarin.Forms;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using Docunet.Model.Documents;
using Docunet.Model.Search;
using Docunet.External;
using System.Collections.Generic;
using Dordetro.Core.Services.Interfaces;
using System.Runtime.InteropServices;
using Dordetro.Core.Extensions;
using Dordetro.Core.Utilities.Unsafe;
using Dordetro.Core.Model.ListView;
using System.Linq;
using Docunet.Constants;
using Docunet.Extensions;
using Docunet.Services.Extras;
using Docunet.Native;
using PCLStorage;
using System.IO;
using System.Runtime.CompilerServices;
using FileAccess = PCLStorage.FileAccess;

namespace Docunet.Services
{
    public class SearchService : ISearchService, IDisposable
    {
        readonly IDocunetManualService documentManualService;
        readonly ISearch searchProvider;
        readonly IAssemblyDependency assemblyDependency;
        readonly IStorageService storageService;
        readonly ILoggingService loggingService;
        /// <summary>
        /// Set only when native initialisation succeeds. While it is false, searches return empty
        /// results without calling the native library.
        /// </summary>
        bool initialised = false;

        public SearchService(ISearch search, IDocunetManualService docunetManualService, IStorageService storage, IAssemblyDependency assembly, ILoggingService loggingService)
        {
            this.searchProvider = search;
            this.documentManualService = docunetManualService;
            this.assemblyDependency = assembly;
            this.storageService = storage;
            this.loggingService = loggingService;
        }

        #region Search Properties

        public bool IsSearchActive { get; set; }

        public SearchResults SearchResults { get; set; }

        #endregion

        /// <summary>
        /// Exceptions are logged and swallowed, which leaves initialised false. A failed start-up
        /// therefore shows up later as empty search results rather than as a crash.
        /// </summary>
        public async Task InitSearchAsync()
        {
            try
            {
                switch (Device.RuntimePlatform)
                {
                    // Android needs the ICU data as a real file on disk. Other platforms
                    // initialise the library directly, without setting a data path.
                    case Device.Android:
                        initialised = await InitAndroidSearch(storageService);
                        break;
                    default:
                        searchProvider.ext_libsearch_init(0);
                        initialised = true;
                        break;
                }
            }
            catch (Exception ex)
            {
                loggingService.LogException(ex, "Failed to Initialise Storage Service");
            }
        }

        class InitAndroidSearchException : Exception { public InitAndroidSearchException() { } }

        /// <summary>
        /// Runs on a worker thread and returns true only if every step finished. An exception
        /// propagates to InitSearchAsync through the await before success is set.
        /// </summary>
        private async Task<bool> InitAndroidSearch(IStorageService storage)
        {
            bool success = false;

            await Task.Run(async () => {
                //We MUST copy the icu datafile into a true physical file on Android  
                if (await storage.LocalStorageDirectory.CheckExistsAsync("icudata.dat") == ExistenceCheckResult.NotFound)
                {
                    //Copy icu data file from assembly into a temporary file.
                    using (Stream stream = assemblyDependency.GetIcuDataStream())
                    {
                        // The data is written to a temporary file first and then moved into place,
                        // so icudata.dat only exists once the copy is complete. Otherwise a
                        // half-written file would pass the existence check on the next start and
                        // be reused.
                        IFile temp = await storage.LocalStorageDirectory.CreateFileAsync("tmpicudata.dat", CreationCollisionOption.ReplaceExisting);
                        using (var fs = await temp.OpenAsync(FileAccess.ReadAndWrite))
                        {
                            stream.CopyTo(fs);
                        }

                        //And now move it to the physical file we will use for searching
                        string dataFilePath = PortablePath.Combine(storage.LocalStorageDirectory.Path, "icudata.dat");
                        await temp.MoveAsync(dataFilePath, NameCollisionOption.ReplaceExisting);

                        // In both branches the data path is handed to the library before
                        // ext_libsearch_init is called.
                        searchProvider.ext_setup_data(dataFilePath);
                        searchProvider.ext_libsearch_init(0);
                    }
                }
                else
                {
                    // OpenIfExists only fetches the existing file so that its path can be passed
                    // on; no copy happens on this branch.
                    IFile dataFile = await storage.LocalStorageDirectory.CreateFileAsync("icudata.dat", CreationCollisionOption.OpenIfExists);
                    searchProvider.ext_setup_data(dataFile.Path);
                    searchProvider.ext_libsearch_init(0);
                }

                success = true;
            });

            return success;
        }

        /// <summary>
        /// Searches every document the filter selects for the given document, except branding
        /// documents, and returns one group per document that has hits. An uninitialised library or
        /// a null or empty query gives an empty collection. The result cap comes from
        /// GetMaxSearchResultsToShow with nResults 0, which is the first page of results.
        /// </summary>
        public async Task<ObservableCollection<CollapsibleGroup<IDocument, MarshalledSearchResult>>> PerformSearchAsync(IDocument document, string documentSearchString, int selectedFilter, bool exactPhrase, bool titlesOnly)
        {
            ObservableCollection<CollapsibleGroup<IDocument, MarshalledSearchResult>> searchResults = new ObservableCollection<CollapsibleGroup<IDocument, MarshalledSearchResult>>();  //empty to start with

            if (!initialised || documentSearchString == null || documentSearchString.Length == 0)
            {
                return searchResults;
            }

            IList<IDocument> documentsToSearch = new List<IDocument>();
            foreach (IDocument doc in documentManualService.GetDocumentsByFilter(document, selectedFilter))
            {
                if (!doc.IsBranding())
                { 
                    documentsToSearch.Add(doc);
            }
            }

            searchResults = await SearchDocumentAsync(documentsToSearch, documentSearchString, selectedFilter, exactPhrase, titlesOnly, GetMaxSearchResultsToShow(selectedFilter, 0));
            return searchResults;
        }


        /// <summary>
        /// Searches a single document, with nResults added to the page size so the cap grows with
        /// the number of results already shown. Always returns a group keyed by the document; the
        /// group is empty when there are no hits or the library is not initialised.
        /// </summary>
        public async Task<CollapsibleGroup<IDocument, MarshalledSearchResult>> SearchDocumentAsync(IDocument document, string documentSearchString, int selectedFilter, bool exactPhrase, bool titlesOnly, int nResults)
        {
            if (!initialised)
            {
                return new CollapsibleGroup<IDocument, MarshalledSearchResult>(document);
            }

            //Hack to return a singular page from the search results
            List<IDocument> documents = new List<IDocument>() { document };

            int maxResults = GetMaxSearchResultsToShow(selectedFilter, nResults);
            ObservableCollection<CollapsibleGroup<IDocument, MarshalledSearchResult>> searchResults = await SearchDocumentAsync(documents, documentSearchString, selectedFilter, exactPhrase, titlesOnly, maxResults);

            return searchResults.Count > 0 ? searchResults[0] : new CollapsibleGroup<IDocument, MarshalledSearchResult>(document);
        }


        /// <summary>
        /// Asks the native library to mark occurrences of the query in the given HTML and returns
        /// the marked-up HTML. The query is first transformed for the document's locale (en_US when
        /// it has none) and for the exact-phrase setting. It is then copied back into managed
        /// memory and re-encoded as a new UTF-8 buffer. A null or empty query returns the HTML
        /// unchanged.
        /// </summary>
        public string HighlightSearchText(string html, MarshalledSearchResult searchResult, string documentSearchString, bool exactPhrase, long pageIndex)
        {
            if (documentSearchString == null || documentSearchString.Length == 0)
            {
                return html;
            }

            IDocument doc = searchResult.ReferencedDocument;

            IntPtr userSearchUTF8str = UnsafeUtils.Utf8IntPtrFromString(documentSearchString);

            IntPtr searchq = IntPtr.Zero;
            IntPtr highlighted = IntPtr.Zero;
            IntPtr hFilePointer = IntPtr.Zero;
            IntPtr searchq_pointer = IntPtr.Zero;

            try
            {
                string relevant_locale = string.IsNullOrEmpty(doc.Locale) ? "en_US" : doc.Locale;

                searchq = searchProvider.ext_libsearch_transformQuery(userSearchUTF8str, relevant_locale, exactPhrase ? 1 : 0);

                string searchstring = UnsafeUtils.StringFromNativeUTF8(searchq);

                searchq_pointer = UnsafeUtils.Utf8IntPtrFromString(searchstring);

                hFilePointer = UnsafeUtils.Utf8IntPtrFromString(html);

                
                // The two null arguments and the page index are passed straight through to the
                // library; the long index is narrowed to int.
                highlighted = searchProvider.ext_libsearch_highlight(hFilePointer, searchq_pointer, relevant_locale, null, null, (int)pageIndex); 

                return UnsafeUtils.StringFromNativeUTF8(highlighted);
            }
            finally
            {
                // Buffers created by UnsafeUtils are released with Marshal.FreeHGlobal, while
                // strings returned by the library go back through ext_libsearch_free. Pointers
                // still at IntPtr.Zero were never assigned and are skipped.
                if (!userSearchUTF8str.Equals(IntPtr.Zero))
                {
                    Marshal.FreeHGlobal(userSearchUTF8str);
                }
                if (!hFilePointer.Equals(IntPtr.Zero))
                {
                    Marshal.FreeHGlobal(hFilePointer);
                }
                if (!searchq_pointer.Equals(IntPtr.Zero))
                {
                    Marshal.FreeHGlobal(searchq_pointer);
                }
                if (!searchq.Equals(IntPtr.Zero))
                {
                    searchProvider.ext_libsearch_free(searchq);
                }
                if (!highlighted.Equals(IntPtr.Zero))
                {
                    searchProvider.ext_libsearch_free(highlighted);
                }
            }
        }

        /// <summary>
        /// Same steps as the overload above, but the locale comes from the document passed in
        /// rather than from a search result's referenced document.
        /// </summary>
        public string HighlightSearchText(string html, IDocument document, string documentSearchString, bool exactPhrase, long pageIndex)
        {
            if (documentSearchString == null || documentSearchString.Length == 0)
            {
                return html;
            }

            IntPtr userSearchUTF8str = UnsafeUtils.Utf8IntPtrFromString(documentSearchString);

            IntPtr searchq = IntPtr.Zero;
            IntPtr highlighted = IntPtr.Zero;
            IntPtr hFilePointer = IntPtr.Zero;
            IntPtr searchq_pointer = IntPtr.Zero;


            try
            {
                string relevant_locale = string.IsNullOrEmpty(document.Locale) ? "en_US" : document.Locale;

                searchq = searchProvider.ext_libsearch_transformQuery(userSearchUTF8str, relevant_locale, exactPhrase ? 1 : 0);

                string searchstring = UnsafeUtils.StringFromNativeUTF8(searchq);

                hFilePointer = UnsafeUtils.Utf8IntPtrFromString(html);

                searchq_pointer = UnsafeUtils.Utf8IntPtrFromString(searchstring);

                highlighted = searchProvider.ext_libsearch_highlight(hFilePointer, searchq_pointer, relevant_locale, null, null, (int)pageIndex);

                return UnsafeUtils.StringFromNativeUTF8(highlighted);
            }
            finally
            {
                if (!userSearchUTF8str.Equals(IntPtr.Zero))
                {
                    Marshal.FreeHGlobal(userSearchUTF8str);
                }
                if (!hFilePointer.Equals(IntPtr.Zero))
                {
                    Marshal.FreeHGlobal(hFilePointer);
                }
                if (!searchq_pointer.Equals(IntPtr.Zero))
                {
                    Marshal.FreeHGlobal(searchq_pointer);
                }
                if (!searchq.Equals(IntPtr.Zero))
                {
                    searchProvider.ext_libsearch_free(searchq);
                }
                if (!highlighted.Equals(IntPtr.Zero))
                {
                    searchProvider.ext_libsearch_free(highlighted);
                }
            }
        }

        /// <summary>
        /// Releases the native library's state. It is called whether or not initialisation
        /// succeeded.
        /// </summary>
        public void Dispose()
        {
            searchProvider.ext_libsearch_dispose();
        }

        /// <summary>
        /// Turns the native result lists into managed groups. The i-th pointer from the native
        /// search belongs to the i-th entry of documentsToSearch; this holds because
        /// CreateDocumentSearch and the native search loop both keep list order. maxResultsPlusOne
        /// is one more than the page size, so reaching it signals that further hits exist.
        /// </summary>
        async Task<ObservableCollection<CollapsibleGroup<IDocument, MarshalledSearchResult>>> SearchDocumentAsync(IList<IDocument> documents, string documentSearchString, int selectedFilter, bool exactPhrase, bool titlesOnly, int maxResultsPlusOne)
        {
            ObservableCollection<CollapsibleGroup<IDocument, MarshalledSearchResult>> searchResults = new ObservableCollection<CollapsibleGroup<IDocument, MarshalledSearchResult>>();

            //We tossed in all the crew docs assuming that we would want to search them, 
            //but they won't open into formatted results so exclude them from search.
            List<IDocument> documentsToSearch = documents.Where(d => !d.IsCrewNet()).ToList();

            IList<DocumentSearch> preprocessedSearchStrings = CreateDocumentSearch(documentsToSearch, documentSearchString, exactPhrase);

            List<IntPtr> documentSearchResults = await SearchDocumentAsync(preprocessedSearchStrings, titlesOnly, maxResultsPlusOne);

            int i = 0;
            foreach (IntPtr pNativeResultSet in documentSearchResults)
            {
                try
                {
                    IntPtr curr = pNativeResultSet;
                    IDocument searchedDoc = documentsToSearch[i++];
                    CollapsibleGroup<IDocument, MarshalledSearchResult> managedResultSet = new CollapsibleGroup<IDocument, MarshalledSearchResult>(searchedDoc);
                    // Each native result is a linked list of libsearch_search_result structs
                    // chained through next. The loop walks to the end of the list even after the
                    // cap is reached.
                    while (curr != IntPtr.Zero)
                    {
                        libsearch_search_result s = (libsearch_search_result)(Marshal.PtrToStructure(curr, typeof(libsearch_search_result)));
                        // GetMaxSearchResultsToShow returns a cap of -1 for an unknown filter.
                        // With that cap nothing is added here, so the document produces no group.
                        if (managedResultSet.Count < maxResultsPlusOne)  //hack for now
                        {
                            managedResultSet.Add(new MarshalledSearchResult(s, searchedDoc, selectedFilter));
                        }
                        curr = s.next;
                    }
                    if (managedResultSet.Count > 0)
                    {
                        // Paging links only appear beyond MINSEARCHRESULTSTOSHOW hits, and in
                        // document scope only beyond MORESEARCHRESULTSTOADD hits.
                        if (managedResultSet.Count > DocunetConstants.MINSEARCHRESULTSTOSHOW)
                        {
                            if (selectedFilter != DocumentScope.Doc || managedResultSet.Count > DocunetConstants.MORESEARCHRESULTSTOADD)
                            { 
                            // A full list, with count equal to the cap, means more hits may
                            // remain, so the last item is flagged HasMore. A shorter list means
                            // everything was fetched, so a Less entry is appended instead.
                            if (managedResultSet.Count == maxResultsPlusOne)  //Was this the last of the max number of search results page to show? If so, add More Link.
                            {
                                AddMoreLink(managedResultSet, selectedFilter);  
                            }
                            else
                            {
                                AddLessLink(managedResultSet, selectedFilter); 
                                }
                            }
                        }
                        searchResults.Add(managedResultSet);
                    }
                }
                finally
                {
                    // Frees each native list once it has been read, including when reading it
                    // throws.
                    searchProvider.ext_libsearch_freeSearchResult(pNativeResultSet);
                }
            }

            return searchResults;
        }

        /// <summary>
        /// Runs one blocking native search per entry on a worker thread and collects the raw result
        /// pointers in input order. The caller owns these pointers and must free each one with
        /// ext_libsearch_freeSearchResult.
        /// </summary>
        Task<List<IntPtr>> SearchDocumentAsync(IList<DocumentSearch> documentsToSearch, bool titlesOnly, int maxResults)
        {
            return Task.Run(() =>
            {
                var results = new List<IntPtr>();

                foreach (var documentSearch in documentsToSearch)
                {
                    IntPtr searchString = UnsafeUtils.Utf8IntPtrFromString(documentSearch.DocumentSearchString);

                    try
                    {
                        // titlesOnly becomes 1 or 0 for the native call, and maxResults is passed
                        // as the native result limit.
                        IntPtr searchResult = searchProvider.ext_libsearch_search(documentSearch.Path, searchString, titlesOnly ? 1 : 0, maxResults);

                        results.Add(searchResult);
                    }
                    finally
                    {
                        if (searchString != IntPtr.Zero)
                        {
                            Marshal.FreeHGlobal(searchString);
                        }
                    }
                }

                return results;
            });
        }

        /// <summary>
        /// Flags the current last result so the UI can offer a More link. Nothing is flagged when
        /// LastItem returns null.
        /// </summary>
        void AddMoreLink(CollapsibleGroup<IDocument, MarshalledSearchResult> group, int selectedFilter)
        {
                MarshalledSearchResult lastResult = group.LastItem();

                if (lastResult != null)
                {
                    lastResult.HasMore = true;
                }
        }

        /// <summary>
        /// Appends a placeholder entry keyed to the group's document, with HasLess set,
        /// PageSequence -1, and an empty title and table-of-contents identifier.
        /// </summary>
        void AddLessLink(CollapsibleGroup<IDocument, MarshalledSearchResult> group, int selectedFilter)
        {
            IDocument doc = group.Key;
            //Add a phony search result to act as the Less link.
            MarshalledSearchResult headerResult = new MarshalledSearchResult(doc)
            {
                HasLess = true,
                PageSequence = -1,
                TableOfContentsIdentifier = string.Empty,
                Title = string.Empty,
            };
            group.Add(headerResult);
        }

        /// <summary>
        /// Pairs each document's locale-specific query with the path of its full-text SQLite file,
        /// which is built from the document code and revision. Input order is kept.
        /// </summary>
        IList<DocumentSearch> CreateDocumentSearch(IList<IDocument> documents, string documentSearchString, bool exactPhrase)
        {
            IList<DocumentSearch> documentSearches = new List<DocumentSearch>();

            foreach (IDocument doc in documents)
            {
                DocumentSearch newDoc = new DocumentSearch(ProcessSearchString(doc, documentSearchString, exactPhrase), storageService.GetAbsolutePathOfFTSSqlLite(doc.Code, doc.RevisionId));
                documentSearches.Add(newDoc);
            }

            return documentSearches;
        }

        /// <summary>
        /// Converts the user text into the library's query syntax for the document's locale,
        /// defaulting to en_US, and returns it as a managed string. The native copy is freed in the
        /// finally block.
        /// </summary>
        string ProcessSearchString(IDocument document, string documentSearchString, bool exactPhrase)
        {
            IntPtr userSearchUTF8str = UnsafeUtils.Utf8IntPtrFromString(documentSearchString);
            
            string relevant_locale = string.IsNullOrEmpty(document.Locale) ? "en_US" : document.Locale;

            IntPtr searchq = searchProvider.ext_libsearch_transformQuery(userSearchUTF8str, relevant_locale ,exactPhrase ? 1 : 0);

            try
            {
                return UnsafeUtils.StringFromNativeUTF8(searchq);
            }
            finally
            {
                if (!userSearchUTF8str.Equals(IntPtr.Zero))
                {
                    Marshal.FreeHGlobal(userSearchUTF8str);
                }
                searchProvider.ext_libsearch_free(searchq);
            }
        }

        /// <summary>
        /// Returns the result cap, which is one more than the number of items to show. Document
        /// scope grows by MORESEARCHRESULTSTOADD each time. Group and position scopes start at
        /// MINSEARCHRESULTSTOSHOW and then grow by MORESEARCHRESULTSTOADD. For example, with group
        /// scope and nResults 0 the cap is MINSEARCHRESULTSTOSHOW + 1; after N results have been
        /// shown it is N + MORESEARCHRESULTSTOADD + 1. Any other filter gives -1.
        /// </summary>
        int GetMaxSearchResultsToShow(int selectedFilter, int nResults)
        {
            switch (selectedFilter)
            {   
                case DocumentScope.Doc:
                    return nResults + DocunetConstants.MORESEARCHRESULTSTOADD + 1;
                case DocumentScope.Group:
                case DocumentScope.Position:
                    return nResults + (nResults == 0 ? DocunetConstants.MINSEARCHRESULTSTOSHOW : DocunetConstants.MORESEARCHRESULTSTOADD) + 1;
                default:
                    return -1;
            }
        }

        



    }
}
