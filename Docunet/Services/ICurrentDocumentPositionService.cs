using System;
using System.Threading.Tasks;
using Docunet.Model.AppData.Layout;
using Docunet.Model.Documents;
using Docunet.Services.Extras;

namespace Docunet.Services {

    /// <summary>
    /// Service to handle the position of the current document
    /// </summary>
    public interface ICurrentDocumentPositionService {
        event UpdateTOC UpdateTOCPosition;
        event TabActivated TabActivated;
        event DocumentChanged DocumentChanged;
        event EventHandler CurrentTabPositionChanged;

        /// <summary>
        /// These are read-only on this contract. Callers change them only through the open, follow
        /// and navigate methods below.
        /// </summary>
        Tab CurrentActiveTab { get; }
        IDocument CurrentDocument { get; }
        string CurrentAnchor { get; }
        string CurrentFilename { get; }
        PositionInformation PreviousLocation { get; }

        void ClearCurrentState();
        Task UpdateAnchorOnCurrentPosition(string anchor);
        Task<bool> UserOpensDocument(IDocument document);
        Task<bool> UserOpensDocumentInNewTab(IDocument document);
        Task<bool> MandatoryOpenDocumentInNewTab(IDocument document);
        Task<bool> OpenBrandingDocumentInNewTab();
        Task<bool> UserOpensDocumentAtAnchor(IDocument document, string fileName, string anchor);
        /// <summary>
        /// UserFollowsLinkDoNotCreateHistory takes the same arguments as this method, including the
        /// optional state.
        /// </summary>
        Task<bool> UserFollowsLink(IDocument document, string fileName, string anchor, string state = "");
        Task<bool> UserFollowsLinkDoNotCreateHistory(IDocument document, string fileName, string anchor, string state = "");
        Task<bool> UserFollowsLinkInNewTab(IDocument document, string fileName, string anchor);
        Task<bool> UserFollowsSearch(MarshalledSearchResult searchResult, string fileName, string originalFileName, string searchPhrase, bool exactPhrase, string state = "");
        Task<bool> UserFollowsSearchInNewTab(MarshalledSearchResult searchResult, string fileName, string originalFileName, string searchPhrase, bool exactPhrase);
        Task<bool> UserOpensDocumentAtAnchorInNewTab(IDocument document, string fileName, string anchor);
        /// <summary>
        /// The caller must supply both the tab and its last known history entry.
        /// allowRestoreAfterFailure defaults to true.
        /// </summary>
        Task<bool> ReopenDocumentAtCurrentPosition(Tab tabToReOpen, TabHistory lastKnownPosition, bool allowRestoreAfterFailure = true);

        /// <summary>
        /// Ensures that webviewservice has a valid tab to work with.  
        /// 
        /// Typically moves away from a restricted document displayed earlier
        /// or opens a document if nothing had ever been opened
        /// or opens an annotation if that's been requested.
        /// 
        /// Used by initial startup and by autoreturn
        /// </summary>
        Task<bool> OpenDocumentWithOutShowingIt(IDocument document);
        /// <summary>
        /// This is the mandatory counterpart of OpenDocumentWithOutShowingIt, whose summary is
        /// above.
        /// </summary>
        Task<bool> MandatoryOpenDocumentWithOutShowingIt(IDocument document);

        /// <summary>
        /// This setter is the only way this contract supplies a page displayer, so set it before
        /// relying on GetPageDisplayer.
        /// </summary>
        void SetPageDisplayer(IPageDisplayer pageDisplayer);
        IPageDisplayer GetPageDisplayer();
        Task<bool> UserOpensLinkInNewTab(IDocument currentDocument, TabData tdi);
        Task<bool> UserNavigatesHistory(TabHistory historicLocation);
        /// <summary>
        /// The web view service is passed in as an argument, so the caller chooses which instance
        /// is used.
        /// </summary>
        Task ReopenSearchResultsForTab(MarshalledSearchResult searchResult, Tab tab, IDocunetWebViewService webViewService);
        void ResetActiveTab();
    }
}
