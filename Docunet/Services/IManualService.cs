/*
 * Defines the store of installed documents: it lists them as plain and CrewNet documents and by
 * key, installs, saves, removes and groups them, and reads page indexes, page counts and audience
 * filters. Document and branding installs run asynchronously and report success as a bool, while
 * most other writes return a bool synchronously.
 */
using System.Collections.Generic;
using Docunet.Model.AppData.Documents;
using Docunet.Model.Documents;
using PCLStorage;

namespace Docunet.Services
{
    public interface IManualService
    {
        IList<IDocument> Documents { get; }
        IList<CrewNetDocument> CrewNetDocuments { get; }

        IDictionary<string, IDocument> DocumentDictionary { get; }

        IList<CrewNetDocument> GetUnreadCrewNetDocuments();
        IList<HDocument> GetUnreadDocuments();
        /// <summary>
        /// Looks up by code and revision, and the current user's device id is passed too, so the
        /// result can depend on the device.
        /// </summary>
        IDocument GetDocument(string code, string currentUserDeviceId, string revisionId);

        void ResetDocuments();

        System.Threading.Tasks.Task<bool> InstallDocumentAsync(IDocumentResponse update, IFile tempFile);

        bool UpdateDocuments(string code, string revisionId);

        bool SaveDocument(IDocument document);

        bool SaveDocument(HDocument document);

        bool SaveDocument(CrewNetDocument document);

        /// <summary>
        /// Unlike the other SaveDocument overloads, this one takes a server response and returns a
        /// document instead of a bool.
        /// </summary>
        IDocument SaveDocument(IDocumentResponse document);

        void AddDeletedDocumentToUpdateHistory(IDocument document);

        bool RemoveDocument(string docCode, string docRevisionId);

        bool RemoveDocument(IDocument document);
        
        bool RemoveGroup(HGroupDocumentResponse group);
        
        bool RemoveParent(HGroupDocumentResponse group);

        IList<HGroupDocumentResponse> GetHDocumentResponse();

        HGroupDocumentResponse GetHDocumentResponseForGroup(HGroupDocumentResponse group);

        bool SaveGroup(HGroupDocumentResponse group);
        HDocument AddDocument(IDocument oldDocument, IDocumentResponse install);
        bool DeleteResponse(DocumentResponse response);
        IList<HGroupDocumentResponse> GetHDocumentResponses();

        System.Threading.Tasks.Task<bool> InstallBrandingAsync(IDocumentResponse branding, IFile file);

        IList<CrewNetDocumentResponse> CrewNetResponses();

        PageTable GetIndexForPage(IDocument document, string fileName);

        long GetPageCountForDocument(IDocument document, string fileName);
        IList<FilterList> GetAudienceFiltersForDocument(IDocument document);
    }
}
