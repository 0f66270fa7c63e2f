/*
 * Describes one node of the update and install trees that can hold both documents and subgroups.
 * Parent is kept apart from UIParent and Children, which form the displayed tree. RemoveDocument
 * and RemoveGroup return whether anything was removed.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Docunet.Model.AppData.Documents;

namespace Docunet.Model.Documents
{
    /// <summary>
    /// A node of the hierarchical update and install trees: a group, a document or a placeholder.
    /// </summary>
    public interface IHGroupResponse
    {
        HGroupDocumentResponse Parent { get; set; }
        IHGroupResponse UIParent { get; set; }
        List<HDocumentResponse> Documents { get; }
        List<HGroupDocumentResponse> Groups { get; }
        ObservableCollection<IHGroupResponse> Children { get; }
        bool DownloadStarted { get; set; }
        /// <summary>
        /// SortKey is settable text, and SortKeyLong is a read-only numeric form of the node's sort
        /// order.
        /// </summary>
        long SortKeyLong { get; }
        string SortKey { get; set; }
        string Owner { get; set; }
        string Name { get; }
        int Level { get; }
        bool IsExpanded { get; set; }
        double TextScaleFactor { get; }

        void NotifyInstall();

        int GetLevel();

        bool RemoveDocument(HDocumentResponse document);

        bool RemoveGroup(HGroupDocumentResponse group);
    }
}
