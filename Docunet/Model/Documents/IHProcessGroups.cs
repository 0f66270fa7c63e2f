/*
 * Holds the top-level groups and documents of a response tree, with add, add-range, clear and
 * remove calls for each list, plus a settable Deletes list. The flattened lists and the maps can
 * only be read through this interface.
 */
using System.Collections.Generic;
using Docunet.Model.AppData.Documents;

namespace Docunet.Model.Documents
{
    /// <summary>
    /// A tree of response groups and documents, with flattened and mapped views of it.
    /// </summary>
    public interface IHProcessGroups
    {
        List<HGroupDocumentResponse> Groups { get; }
        List<HDocumentResponse> Documents { get; }
        List<IHGroupResponse> Deletes { get; set; }
        List<HDocumentResponse> FlattenedDocuments { get; }
        List<HDocumentResponse> FlattenedAndSortedDocuments { get; }
        List<HGroupDocumentResponse> FlattenedGroups { get; }
        /// <summary>
        /// Groups are looked up by a long id and documents by a string key, and a Dictionary holds
        /// one value per key.
        /// </summary>
        Dictionary<long, HGroupDocumentResponse> MappedGroups { get; }
        Dictionary<string, HDocumentResponse> MappedDocuments { get; }

        void AddGroup(HGroupDocumentResponse group);
        void AddGroupRange(IList<HGroupDocumentResponse> group);
        void ClearGroups();
        bool RemoveGroup(HGroupDocumentResponse group);
        void AddDocument(HDocumentResponse document);
        void AddDocumentRange(IList<HDocumentResponse> documents);
        void ClearDocuments();
        bool RemoveDocument(HDocumentResponse document);
    }
}
