/*
 * Holds a tree of document groups plus loose top-level documents, and exposes flattened, sorted
 * and keyed views of that tree. Groups and documents are stored in two private lists that change
 * only through the Add, Remove and Clear methods. Each read of a view property walks the tree
 * again recursively and builds a new result. MappedGroups and MappedDocuments are built from
 * FlattenedGroups and FlattenedDocuments, so a repeated id (or a repeated Code plus RevisionId)
 * makes ToDictionary throw.
 */
using System.Collections.Generic;
using System.Linq;
using Docunet.Model.AppData.Documents;
using Newtonsoft.Json;

namespace Docunet.Model.Documents
{
    public class HDocumentResponseContainer : IHProcessGroups
    {
        /// <summary>
        /// Returns a copy on every read, so adding to or removing from the returned list leaves the
        /// container unchanged.
        /// </summary>
        public List<HGroupDocumentResponse> Groups => groups.ToList();
        public List<IHGroupResponse> Deletes { get; set; } = new List<IHGroupResponse>();

        public void AddGroup(HGroupDocumentResponse group)
        {
            groups.Add(group);
        }

        public void AddGroupRange(IList<HGroupDocumentResponse> group)
        {
            groups.AddRange(group);
        }

        public void ClearGroups()
        {
            groups.Clear();
        }

        public bool RemoveGroup(HGroupDocumentResponse group)
        {
            return groups.Remove(group);
        }

        /// <summary>
        /// This is also a copy; change documents through AddDocument or RemoveDocument.
        /// </summary>
        public List<HDocumentResponse> Documents => docs.ToList();

        public void AddDocument(HDocumentResponse document)
        {
            docs.Add(document);
        }

        public void AddDocumentRange(IList<HDocumentResponse> documents)
        {
            docs.AddRange(documents);
        }

        public void ClearDocuments()
        {
            docs.Clear();
        }

        public bool RemoveDocument(HDocumentResponse document)
        {
            return docs.Remove(document);
        }

        /// <summary>
        /// Top-level documents come first, then group documents in depth-first order, and nothing
        /// is sorted by SortKeyLong here.
        /// </summary>
        public List<HDocumentResponse> FlattenedDocuments
        {
            get
            {
                var result = new List<HDocumentResponse>();
                result.AddRange(Documents);
                result.AddRange(GetDocumentsFromGroups(Groups));
                return result;
            }
        }

        /// <summary>
        /// For each group this takes its own Documents, then recurses into its subgroups before
        /// moving on to the next sibling.
        /// </summary>
        private List<HDocumentResponse> GetDocumentsFromGroups(IList<HGroupDocumentResponse> groups)
        {
            var result = new List<HDocumentResponse>();
            foreach (var grp in groups)
            {
                result.AddRange(grp.Documents);
                result.AddRange(GetDocumentsFromGroups(grp.Groups));
            }
            return result;
        }

        /// <summary>
        /// Top-level documents and groups are ordered together by SortKeyLong, and each group is
        /// then expanded in place. For example, a group with key 1 and a document with key 2 give
        /// the group's documents first, then the document. OrderBy is stable, so equal keys keep
        /// documents ahead of groups.
        /// </summary>
        public List<HDocumentResponse> FlattenedAndSortedDocuments
        {
            get
            {
                var result = new List<HDocumentResponse>();
                var mixed = new List<IHGroupResponse>();

                mixed.AddRange(Documents);
                mixed.AddRange(Groups);

                mixed = mixed.OrderBy(gr => gr.SortKeyLong).ToList();

                foreach (var item in mixed)
                {
                    if (item is HGroupDocumentResponse grp)
                    {
                        result.AddRange(GetDocumentsFromGroup(grp));
                        continue;
                    }

                    result.Add(item as HDocumentResponse);
                }

                return result;
            }
        }

        /// <summary>
        /// This walks Children in their stored order without re-sorting them, and nested groups are
        /// expanded where they occur.
        /// </summary>
        private List<HDocumentResponse> GetDocumentsFromGroup(HGroupDocumentResponse group)
        {
            var result = new List<HDocumentResponse>();
            foreach (var item in group.Children)
            {
                if (item is HGroupDocumentResponse grp)
                {
                    result.AddRange(GetDocumentsFromGroup(grp));
                    continue;
                }

                result.Add(item as HDocumentResponse);
            }

            return result;
        }

        /// <summary>
        /// Top-level groups come first, followed by every descendant group.
        /// </summary>
        public List<HGroupDocumentResponse> FlattenedGroups
        {
            get
            {
                var result = new List<HGroupDocumentResponse>();
                result.AddRange(Groups);
                result.AddRange(GetGroupsFromGroups(Groups));
                return result;
            }
        }

        /// <summary>
        /// For each group this adds its direct subgroups, then recurses into those subgroups for
        /// deeper levels.
        /// </summary>
        private List<HGroupDocumentResponse> GetGroupsFromGroups(List<HGroupDocumentResponse> groups)
        {
            var result = new List<HGroupDocumentResponse>();
            foreach (var grp in groups)
            {
                result.AddRange(grp.Groups);
                result.AddRange(GetGroupsFromGroups(grp.Groups));
            }

            return result;
        }

        // HGroup ids are taken from .com and _should be_ unique. 
        public Dictionary<long, HGroupDocumentResponse> MappedGroups => FlattenedGroups.ToDictionary(g => g.id);

        // HDocument ids are taken from .com and _should be_ unique, even across revisions. 
        public Dictionary<string, HDocumentResponse> MappedDocuments => FlattenedDocuments.ToDictionary(d => d.Code + d.RevisionId);

        /// <summary>
        /// The public Groups and Documents properties only return copies of these lists, so the
        /// lists themselves are never handed out.
        /// </summary>
        private List<HGroupDocumentResponse> groups = new List<HGroupDocumentResponse>();
        private List<HDocumentResponse> docs = new List<HDocumentResponse>();
    }
}
