/*
 * Declares the state and actions behind the document viewer. State covers the current
 * FormsWebView, search results and options, table-of-contents sections, page counters, three
 * display layers, an audience picker and flags for which side panel is active. Most members are
 * read-write properties backed by PropertyChanged, which suits data binding. Methods run searches
 * and move between hits, refresh the sections table and save page state before navigation or
 * sleep. Others switch layers and audiences.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using Docunet.Model;
using Docunet.Model.AppData.Layout;
using Docunet.Model.Documents;
using Docunet.Model.Search;
using Docunet.Services.Extras;
using Syncfusion.ListView.XForms;
using Dordetro.Core.Model.ListView;
using WebView;
using Xamarin.Essentials;
using Xamarin.Forms;
using Tab = Docunet.Model.AppData.Layout.Tab;

namespace Docunet.Services {
    /// <summary>
    /// Service to handle the rendering of the active document
    /// </summary>
    public interface IDocunetWebViewService {

        event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised with a ShowSectionOnTOC delegate so listeners can reveal a section in the table
        /// of contents.
        /// </summary>
        event ShowSectionOnTOC OnShowSectionOnTOC;

        FormsWebView CurrentWebView { get; set; }
        string CurrentDetailView { get; }
        bool ShowDocumentLibrary { get; set; }
        bool CheckforUpdatesFinished { get; set; }
        SearchResults SearchResults { get; set; }
        bool SearchInProgress { get; set; }
        string DocumentSearchString { get; set; }
        int PreviousSelectedRevisionNoticeIndex { get; set; }
        bool InstallingUpdates { get; }
        bool IsPinned { get; }
        DocunetConfiguration DocunetConfiguration { get; }
        MarshalledSearchResult SelectedTableItem { get; }
        /// <summary>
        /// The split mode enum is nested in StaticMethods and can only be read here.
        /// </summary>
        StaticMethods.ScreenSplitMode SplitMode { get; }
        int SelectedFilter { get; set; }
        bool ExactPhrase { get; set; }
        bool TitlesOnly { get; set; }
        bool EnableTabsClick { get; set; }
        TableState CurrentTableState { get; set; }
        bool ShowDocuments { get; set; }
        bool ShowNotices { get; set; }
        bool PreviouslyUnpinned { get; set; }
        bool IsDeleting { get; set; }
        /// <summary>
        /// PageIndex and PageCount are long values; PageCountLabel is their read-only text form.
        /// </summary>
        long PageIndex { get; set; }
        long PageCount { get; set; }
        bool DisplayPageInformation { get; set; }
        string PageCountLabel { get; }
        bool HasNextPage { get; set; }
        bool HasPreviousPage { get; set; }
        bool ViewingThumbnails { get; set; }
        IDocument CurrentThumbnailDocument { get; set; }
        /// <summary>
        /// Layer1 to Layer3 and Layer1Active to Layer3Active form two sets of three flags matched
        /// by number. DisplayCorrectLayerAsync takes the chosen layer as an int.
        /// </summary>
        bool Layer1 { get; set; }
        bool Layer2 { get; set; }
        bool Layer3 { get; set; }
        bool Layer1Active { get; set; }
        bool Layer2Active { get; set; }
        bool Layer3Active { get; set; }

        /// <summary>
        /// Audiences can only be read; AudiencePickerKeys can be reassigned, while
        /// UnfilteredAudiencePickerKeys keeps the full key list.
        /// </summary>
        Dictionary<string, string> Audiences { get; }
        List<string> UnfilteredAudiencePickerKeys { get; }

        string AudienceSearchText { get; set; }
        IList<string> AudiencePickerKeys { get; set; }
        bool ShowAudiencePicker { get; set; }
        bool IsAudienceVisible { get; set; }
        bool IsPickerEnabled { get; set; }
        bool IsNavigating { get; set; }
        string DefaultAudienceKey { get; set; }
        string SelectedAudience { get; set; }
        /// <summary>
        /// RevealAudienceCategories is a double, not a flag.
        /// </summary>
        double RevealAudienceCategories { get; set; }
        string AudiencePickerColour { get; set; }
        bool ShowAudienceCategories { get; set; }

        /// <summary>
        /// ToggleMax is a type nested in the DocunetWebViewService class.
        /// </summary>
        DocunetWebViewService.ToggleMax ToggleMaximizeOnScroll { get; set; }
        bool IsSettingsActive { get; set; }
        bool IsSearchActive { get; set; }

        bool IsTableContentsActive { get; set; }

        bool IsUpdatesActive { get; set; }

        bool EnableUpdatesReporting { get; set; }

        bool IsInstallsActive { get; set; }

        bool IsAnnotationsActive { get; set; }

        bool IsUpdateHistoryActive { get; set; }

        bool IsMasterPresented { get; set; }
        AnnotationResults AnnotationResults { get; set; }
        ObservableRangeCollection<IGroupItem> TableSections { get; set; }

        /// <summary>
        /// tab defaults to null and restore defaults to true.
        /// </summary>
        Task<bool> SearchItemSelected(MarshalledSearchResult searchResult, Tab tab = null, bool restore = true);
        Task<bool> HandleNextSearchSelectionAsync(MarshalledSearchResult selectedItem);
        Task HandleSearchMoreSelected(MarshalledSearchResult result);
        Task HandleSearchLessSelected(MarshalledSearchResult result);
        void UpdateSearchActivity(MarshalledSearchResult result);

        void DisplayDocumentSectionsOnTable(bool displayChildren = false);
        void UpdateNoticesAndRevisions();
        void UpdateSectionsTable(TabHistory page, bool showChildren = true);
         /// <summary>
         /// Updates activity for the given anchor string.
         /// </summary>
         void UpdateActivity(string anchor);
        void HandleNoticesAndRevisions(string label);
        Task SearchHighlight(SearchHighlight sh);
        /// <summary>
        /// Two separate save points exist: one before navigating away and one before the app
        /// sleeps.
        /// </summary>
        Task SaveCurrentPageStateBeforeNavigation();
        Task SaveCurrentPageStateBeforeSleep();
        /// <summary>
        /// Remove the little line that's between the two halves when pinned
        /// </summary>
        void HideScrim();

        Task PerformSearch(IDocument currentDocument = null);
        void PinOrUnpinLeftPane();
        void RaisePropertyChangedOnPin();
        Task SelectAndUpdateLayerAsync();
        Task DisplayCorrectLayerAsync(int selectedLayer);
        Task GetAvailableLayersAsync();
        /// <summary>
        /// Takes the Entry control itself and reads its text to filter the audience keys.
        /// </summary>
        void SearchAudience(Entry searchBar);
        /// <summary>
        /// doEffectivity defaults to true.
        /// </summary>
        Task SelectAudienceAsync(string audience, bool doEffectivity = true);
        /// <summary>
        /// Audiences load either from a document plus a default audience key or from a Tab.
        /// </summary>
        Task LoadAudienceAsync(IDocument document, string defaultAudience);
        Task LoadAudienceAsync(Tab tab);
        void AudienceSelected(SfListView lstView);

        void ClearSelectedSearch();
        void DisplayRootDocumentSectionsOnTable(bool displayChildren);
        /// <summary>
        /// pageSequence is a long; state defaults to an empty string.
        /// </summary>
        Task<bool> HighlightPageWithSearchData(IDocument document, long pageSequence, string anchor, string searchPhrase, bool exactPhrase, string state = "");
    }
}
