/*
 * Declares manual-side operations on installed documents: resolving file names and revisions,
 * installing downloaded responses and CrewNet PDFs, and unpacking thumbnails. It also looks up
 * pages and anchors in a document's index tables. The add, update and group methods of the
 * downloader contract appear here with the same signatures. It keeps an UpdateHistory list that
 * callers can truncate, extend with deleted documents and announce through NotifyUpdateHistory.
 * The web view service comes in through a setter-only property, so it can be supplied after the
 * service is built.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Docunet.Model.AppData.Documents;
using Docunet.Model.Documents;
using Docunet.Model.Layout;
using PCLStorage;
using Xamarin.Forms;

namespace Docunet.Services {
    /// <summary>
    /// Service to hanndle the display of the manual
    /// </summary>
    public interface IDocunetManualService {
        /// <summary>
        /// Write-only, so callers can supply the web view service but cannot read it back through
        /// this interface.
        /// </summary>
        DocunetWebViewService DocunetWebViewService { set; }
        IList<DocumentUpdateHistory> UpdateHistory { get; }

        /// <summary>
        /// The pdf flag defaults to false; pass true to resolve the name for PDF content.
        /// </summary>
        string ResolveFilename(IDocument document, string fileName, bool pdf = false);
        string ResolveCrewNetPdfViewerJSFileName(string fileName);
        IDocument GetDocument(string code, string owner = null, string revisionId = null);
        (IDocument Document, bool Effective) GetDocumentWithEffectiveRevisionID(string code, string owner = null, string revisionId = null);
        IList<IDocument> GetDocumentsByFilter(IDocument document, int selectedFilter);
        Task<TableContentSection> CreateBrandingSectionAsync(IDocument branding, CancellationToken token = default(CancellationToken));
        /// <summary>
        /// Returns the TableContentSection directly rather than a Task, though it still accepts a
        /// CancellationToken.
        /// </summary>
        TableContentSection CreateCrewnetSectionAsync(IDocument document, CancellationToken token = default(CancellationToken));
        Task<bool> InstallDocumentAsync(IDocumentResponse response, IFile tempFile, CancellationToken token = default(CancellationToken));
        Task<ImageSource> LoadThumbnail(IDocument document, PDFThumbnail thumbnail, CancellationToken token = default(CancellationToken));
        Task<IFile> DownloadDocumentAsync(IDocumentResponse response, CancellationToken token = default(CancellationToken));
        Task<IFile> GetPageFromDocumentAsync(IDocumentResponse document, string filename, CancellationToken token = default(CancellationToken));

        Task ExpandThumbnailVffDataAsync(IDocument document, List<PDFThumbnail> thumbnails, CancellationToken token = default(CancellationToken));
        Task<IFile> WriteHighlightPageForDocumentAsync(IDocumentResponse document, string filename, string html, CancellationToken token = default(CancellationToken));
        /// <summary>
        /// The index lookups return page or anchor rows by a long index, by anchor string or by
        /// file name; GetFirstAnchorTable needs only the document.
        /// </summary>
        PageTable GetPageFromIndex(IDocument document, long index);
        AnchorTable GetAnchorFromIndexPDF(IDocument document, long index);
        AnchorTable GetAnchorTableFromAnchor(string anchor, IDocument document);
        AnchorTable GetFirstAnchorTable(IDocument document);
        PageTable GetIndexForPage(IDocument document, string fileName);
        IDocument AddOrUpdateDocument(IDocumentResponse response, byte[] checksum = null);
        IDocument AddDocument(IDocumentResponse response, byte[] checksum);
        HDocument AddDocument(Document oldDocument, IDocumentResponse response);
        HGroupDocumentResponse AddOrUpdateGroup(HGroupDocumentResponse response);

        IDocument UpdateDocument(IDocumentResponse response, byte[] checksum, IDocument document);
        /// <summary>
        /// TruncateUpdateHistory, AddDeletedDocumentToUpdateHistory and NotifyUpdateHistory all act
        /// on the UpdateHistory list exposed above.
        /// </summary>
        void TruncateUpdateHistory();
        Task<bool> CompactAsync(IDocument document);
        Task<IFolder> GetRevisionFolderAsync(IDocument document);
        void AddDeletedDocumentToUpdateHistory(IDocument document);
        void NotifyUpdateHistory();

        /// <summary>
        /// Logic can get changed when tokens are processed, so update display if autoreturn
        /// should go to an effective revision
        /// </summary>
        /// <param name="revisions"></param>
        /// <returns></returns>
        string GetEffectiveRevisionId(List<IDocument> revisions);

        /// <summary>
        /// Changed flag on documents in the collection is reset when we change document, so save it
        /// for the next load
        /// </summary>
        /// <param name="document"></param>
        void ClearChangedFlagOnDocument(IDocument document);

        /// <summary>
        /// Look for an anchor by filename in the index
        /// </summary>
        /// <param name="document"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        string GetAnchorFromFile(IDocument document, string fileName);
        Task<string> LookUpTitle(IDocument currentDocument, string sectionId);
        /// <summary>
        /// The CrewNet members take int ids (an expired id or a notice id) rather than the code and
        /// revision strings used by the other lookups.
        /// </summary>
        Task DeleteExpiredCrewNetPdfFile(int expiredCrewNetId);
        void AddOrUpdateCrewNetDocument(CrewNetDocumentResponse crewNetDocumentResponse);
        Task InstallCrewNetDocumentPDF(string uri, CrewNetDocumentResponse crewNetDocumentResponse, CancellationToken token = default(CancellationToken));
        IDocument GetCrewNetDocument(int noticeID);
        void UpdateCrewNetDocumentWithCurrentDate(CrewNetDocument crewnetDocument);
    }
}
