/*
 * Declares local storage for three kinds of document record (Document, HDocument and
 * CrewNetDocument) and their responses, group responses and update history. Create methods build
 * new instances and SaveDocument or SaveDocuments store them. Get and Remove overloads read or
 * delete each kind, most with a variant that takes an owner string. The service also exposes
 * Documents and DocumentFilters lists, raises DocumentFilterChanged when filters change, and
 * computes the read-and-sign and unread CrewNet counts shown in the UI.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Docunet.Model.AppData.Documents;
using Docunet.Model.Documents;
using Dordetro.Core.Model.AppData;

namespace Docunet.Services {

    /// <summary>
    /// Service to handle the saving and loading of documents on the device
    /// </summary>
    public interface IDocumentService {
        List<IDocument> Documents { get; }
        List<DocumentFilterItem> DocumentFilters { get; }

        Document CreateNewDocument();
        DocumentResponse CreateNewDocumentResponse();

        HDocument CreateNewHDocument();
        HDocumentResponse CreateNewHDocumentResponse();

        CrewNetDocument CreateNewCrewNetDocument();
        CrewNetDocumentResponse CreateCrewNetDocumentResponse();

        /// <summary>
        /// Constrained to AppDataBase, so any stored record type can go through one generic call,
        /// which returns a bool outcome.
        /// </summary>
        bool SaveDocument<T>(T document) where T : AppDataBase;

        bool SaveDocuments<T>(IList<T> document) where T : AppDataBase;
        IList<Document> GetAllDocuments();
        IList<HDocument> GetAllHDocuments();
        IList<CrewNetDocument> GetAllCrewNetDocuments();
        IList<Document> GetSavedDocuments();
        IList<Document> GetSavedDocuments(string owner);

        IList<HDocument> GetSavedHDocuments();
        IList<HDocument> GetSavedHDocuments(string owner);

        IList<CrewNetDocument> GetSavedCrewNetDocuments();
        IList<CrewNetDocument> GetSavedCrewNetDocuments(string owner);

        IList<HGroupDocumentResponse> GetHGroupResponses();
        IList<HGroupDocumentResponse> GetHGroupResponses(string owner);

        IList<DocumentUpdateHistory> GetUpdateHistory();
        IList<DocumentUpdateHistory> GetUpdateHistory(string owner);

        bool Remove(Document document);
        bool Remove(HDocument document);
        bool Remove(CrewNetDocument document);
        bool Remove(DocumentUpdateHistory history);
        bool Remove(HGroupDocumentResponse response);

        /// <summary>
        /// GetDocument(code, revisionId) asks for one revision. GetDocument(code) takes only the
        /// code. GetDocument&lt;T&gt; and GetDocumentByPrimaryKey look up by id instead.
        /// </summary>
        IDocument GetDocument(string code, string revisionId);
        IDocument GetBranding();
        T GetDocument<T>(string id);
        IDocument GetDocumentByPrimaryKey(string id);

        void ResetDocuments();
        void ProcessDocumentTokens();

        /// <summary>
        /// Works out the DocumentLocation to open for a document and a requested anchor. It is the
        /// only asynchronous member of this interface.
        /// </summary>
        Task<DocumentLocation> GetIntialAnchorAndFileForDocument(IDocument document, string anchor);
        void UpdateDocuments(string code, string revisionId);
        void RemoveDocument(string code, string revisionId);
        IDocument GetDocument(string code);

        void UpdateDocumentsReadAndSignStatusFromTokens(HDocument hdocument);
        /// <summary>
        /// Rebuilds DocumentFilters; subscribers learn of filter changes through
        /// DocumentFilterChanged.
        /// </summary>
        void BuildDocumentFilterList();

        /// <summary>
        /// Used to update the tab bar with the number of outstanding read and signs
        /// </summary>
        /// <returns></returns>
        int GetMandatoryReadAndSignCount();

        /// <summary>
        /// Unread crewnet documents for full-sized documents list UI
        /// </summary>
        /// <returns></returns>
        int GetCrewNetUnReadDocumentsCount();

        event EventHandler DocumentFilterChanged;
    }
}
