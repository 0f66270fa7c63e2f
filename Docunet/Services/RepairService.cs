/*
 * Finds and removes corrupt per-user records: groups whose id appears more than once, documents
 * with no Code, and documents or document responses that share a Code and RevisionId.
 * ShouldRepairData only checks for these conditions. RepairData runs the matching repairs for each
 * user profile and reports messages and progress through the reporter it receives. Group repair
 * rebuilds each user's group tree in memory, deletes groups with no documents anywhere beneath
 * them, and merges same-id groups that hold documents into the deepest copy before deleting the
 * others.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Docunet.Model.AppData.Documents;
using Docunet.Model.DataInterfaces;
using Docunet.ViewModels;
using Dordetro.Core.Interfaces;
using Dordetro.Core.Model.AppData;
using Dordetro.Core.Services.Interfaces;

namespace Docunet.Services
{
    public class RepairService : IRepairService
    {
        private readonly IPersistenceService persistenceService;
        private readonly ILoggingService loggingService;
        private readonly IUserService userService;

        public RepairService(IPersistenceService persistenceService, ILoggingService loggingService, IUserService userService)
        {
            this.persistenceService = persistenceService;
            this.loggingService = loggingService;
            this.userService = userService;
        }


        /// <summary>
        /// Set only by RepairData; until then Message and Progress do nothing.
        /// </summary>
        private IMigrationReporter Reporter { get; set; }


        /// <summary>
        /// Rescans users, then returns true at the first user with any of the four problems; the ||
        /// checks stop at the first that holds. An exception while checking one user is logged and
        /// the next user is checked, so a user that fails every check never causes a true result.
        /// </summary>
        public bool ShouldRepairData()
        {
            userService.ScanForUsers();
            var profiles = userService.AllUsers;
            foreach (var user in profiles)
            {
                try
                {
                    // Check has duplicates
                    if (HasDuplicateGroups(user.DeviceID) || HasEmptyDocuments(user.DeviceID) || HasDuplicateDocuments(user.DeviceID) || HasDuplicateDocumentResponses(user.DeviceID))
                        return true;
                }
                catch (Exception ex)
                {
                    loggingService.LogException(ex, $"Error ShouldRepairData: {user.Name}");
                }
            }

            return false;
        }

        /// <summary>
        /// Repairs users in turn, and an exception for one user is logged without stopping the
        /// rest. The duplicate-document repair runs after empty documents are deleted, so documents
        /// with a null Code are normally gone before keys are built from Code.
        /// </summary>
        public async Task RepairData(IMigrationReporter reporter)
        {
            this.Reporter = reporter;

            // Recount users as could have changed
            var profiles = userService.AllUsers;
            var max = profiles.Count();
            // Each user adds an equal share of 1.0. For example, 4 profiles give 0.25 each,
            // reaching 1.0 after the last. The max > 0 guard avoids dividing by zero, and with no
            // users the loop never runs and progress stays 0.
            var increment = max > 0 ? 1.0 / profiles.Count() : 1.0;
            float progress = 0;
            await Progress(progress);
            foreach (var user in profiles)
            {
                try
                {
                    Message($"Repairing profile {user.Name}");

                    loggingService.LogWithExtra("Repairing db group duplication", new Dictionary<string, string> { { "Profile", user.Name } });
                    await Task.Delay(10);

                    if (HasDuplicateGroups(user.DeviceID))
                        await RepairDuplicateGroups(user.DeviceID);

                    if (HasEmptyDocuments(user.DeviceID))
                        await RepairEmptyDocuments(user.DeviceID);

                    // Either kind of duplicate leads to the same repair, which scans both
                    // documents and responses.
                    if (HasDuplicateDocuments(user.DeviceID) || HasDuplicateDocumentResponses(user.DeviceID))
                        RepairDuplicateDocuments(user);
                }
                catch (Exception ex)
                {
                    loggingService.LogException(ex, $"Excepiton Repairing db for {user.Name}");
                }
                finally
                {
                    // Progress is advanced in finally so the bar still moves when a user's repair
                    // throws.
                    progress += (float)increment;
                    await Progress(progress);
                }
            }
        }

        /// <summary>
        /// Returns true as soon as the lowercase id of any of the user's group records has been
        /// seen before. The List.Contains lookup makes this quadratic in the number of groups.
        /// </summary>
        private bool HasDuplicateGroups(string userId)
        {

            var ids = new List<long>();
            var records = persistenceService
                .GetAllRecords<HGroupDocumentResponse, IHGroupDocumentResponseRecord>()
                .Where(g => g.Owner.Equals(userId));
            foreach (var r in records)
            {
                var id = r.id;
                // Duplicate in db -> repair!
                if (ids.Contains(id))
                    return true;

                ids.Add(id);
            }

            return false;
        }

        private bool HasEmptyDocuments(string userId)
        {
            var documents = persistenceService
                .GetRecords<HDocument>(g => g.Owner.Equals(userId));
            foreach (var document in documents)
            {
                if (document.Code == null)
                    return true;
            }

            return false;
        }
        /// <summary>
        /// Deletes every document of the user whose Code is null, pausing 50 ms before each delete.
        /// </summary>
        private async Task RepairEmptyDocuments(string userId)
        {
            var documents = persistenceService
                .GetRecords<HDocument>(g => g.Owner.Equals(userId));
            foreach (var document in documents)
            {
                if (document.Code == null)
                {
                    await Task.Delay(50);
                    persistenceService.DeleteRecord(document);
                }
            }
        }

        /// <summary>
        /// Keys documents by Code and RevisionId joined with a hyphen. For example, Code "A1" and
        /// RevisionId "3" give "A1-3", and a second document with that key means a duplicate.
        /// </summary>
        private bool HasDuplicateDocuments(string userId)
        {
            var documents = persistenceService
                .GetRecords<HDocument>(g => g.Owner.Equals(userId));

            var docIds = new Dictionary<string, HDocument>();
            foreach (var document in documents)
            {
                var id = document.Code + "-" + document.RevisionId;
                // Duplicate in db -> repair!
                if (docIds.ContainsKey(id))
                    return true;

                docIds.Add(id, document);
            }

            return false;
        }

        /// <summary>
        /// Same check as HasDuplicateDocuments, applied to document responses.
        /// </summary>
        private bool HasDuplicateDocumentResponses(string userId)
        {
            var documentResponses = persistenceService
                .GetRecords<HDocumentResponse>(g => g.Owner.Equals(userId));

            var docIds = new Dictionary<string, HDocumentResponse>();
            foreach (var documentResponse in documentResponses)
            {
                var id = documentResponse.Code + "-" + documentResponse.RevisionId;
                // Duplicate in db -> repair!
                if (docIds.ContainsKey(id))
                    return true;

                docIds.Add(id, documentResponse);
            }

            return false;
        }

        /// <summary>
        /// Carries the owner, Code and RevisionId that DeleteDocument needs to find every record of
        /// a duplicated pair. Name is only logged.
        /// </summary>
        private class DocumentInfo
        {
            public DocumentInfo(string name, string code, string revisionId, UserProfile user)
            {
                Name = name;
                Code = code;
                RevisionId = revisionId;
                User = user;
            }

            public string Name { get; set; }
            public string Code { get; set; }
            public string RevisionId { get; set; }

            public UserProfile User { get; set; }
        }

        /// <summary>
        /// Collects one DocumentInfo per duplicated key from documents first and then from
        /// responses. Because both share duplicateList, a key duplicated in both tables is recorded
        /// and deleted once. Name comes from TableTitle for documents and from Name for responses.
        /// </summary>
        private void RepairDuplicateDocuments(UserProfile user)
        {
            var duplicateList = new Dictionary<string, DocumentInfo>();
            var documents = persistenceService
                .GetRecords<HDocument>(g => g.Owner.Equals(user.DeviceID));

            var docIds = new Dictionary<string, HDocument>();
            foreach (var document in documents)
            {
                var id = document.Code + "-" + document.RevisionId;
                // Duplicate in db -> repair!
                if (docIds.ContainsKey(id))
                {
                    loggingService.LogWithExtra("Duplicate Document found", new Dictionary<string, string>
                    {
                        {"Profile", user.Name},
                        {"Designator", user.Designator},
                        {"Title", document.TableTitle},
                        {"Code", document.Code},
                        {"RevisionId", document.RevisionId}
                    });

                    // A key seen three times is logged twice but stored once.
                    if (!duplicateList.ContainsKey(id))
                        duplicateList.Add(id, new DocumentInfo(document.TableTitle, document.Code, document.RevisionId, user));
                }
                else
                    docIds.Add(id, document);
            }

            var documentResponses = persistenceService
                .GetRecords<HDocumentResponse>(g => g.Owner.Equals(user.DeviceID));

            var docResIds = new Dictionary<string, HDocumentResponse>();
            foreach (var documentResponse in documentResponses)
            {
                var id = documentResponse.Code + "-" + documentResponse.RevisionId;
                // Duplicate in db -> repair!
                if (docResIds.ContainsKey(id))
                {
                    loggingService.LogWithExtra("Duplicate DocumentResponse found", new Dictionary<string, string>
                    {
                        {"Profile", user.Name},
                        {"Designator", user.Designator},
                        {"Title", documentResponse.Title},
                        {"Code", documentResponse.Code},
                        {"RevisionId", documentResponse.RevisionId}
                    });

                    if (!duplicateList.ContainsKey(id))
                        duplicateList.Add(id, new DocumentInfo(documentResponse.Name, documentResponse.Code,
                            documentResponse.RevisionId, user));
                }
                else
                    docResIds.Add(id, documentResponse);
            }

            foreach (var duplicate in duplicateList.Values)
            {
                loggingService.LogWithExtra("Deleting document duplicates", new Dictionary<string, string>
                {
                    {"Profile", user.Name},
                    {"Designator", user.Designator},
                    {"Title", duplicate.Name},
                    {"Code", duplicate.Code},
                    {"RevisionId", duplicate.RevisionId}
                });

                DeleteDocument(duplicate);
            }
        }

        /// <summary>
        /// Deletes every response and every document of that owner matching the Code and
        /// RevisionId, including the first copy kept in the lookup dictionaries. Responses are
        /// deleted before documents.
        /// </summary>
        private void DeleteDocument(DocumentInfo duplicate)
        {
            var duplicateResponses = persistenceService.GetRecords<HDocumentResponse>(r => r.Owner.Equals(duplicate.User.DeviceID) && r.Code == duplicate.Code && r.RevisionId == duplicate.RevisionId);
            persistenceService.DeleteRecords(duplicateResponses);
            var duplicateDocuments = persistenceService.GetRecords<HDocument>(r => r.Owner.Equals(duplicate.User.DeviceID) && r.Code == duplicate.Code && r.RevisionId == duplicate.RevisionId);
            persistenceService.DeleteRecords(duplicateDocuments);
        }

        /// <summary>
        /// Builds the user's group tree in memory. Each group with a Parent is attached to its
        /// parent's dictionary entry, and the returned list mixes top-level groups with responses
        /// that have no parent, hence List of object. Responses whose Action is "delete" are left
        /// out, and others with a parent are attached to that parent group.
        /// </summary>
        private List<object> GetGroupHierarchy(string userId)
        {
            var groupRecords = persistenceService
                .GetAllRecords<HGroupDocumentResponse, IHGroupDocumentResponseRecord>()
                .Where(g => g.Owner.Equals(userId))
                .ToDictionary(g => g.Id, g => g);

            // Group the Groups
            foreach (var kvp in groupRecords)
            {
                if (kvp.Value.Parent != null)
                {
                    var parentId = kvp.Value.Parent.Id;
                    groupRecords[parentId]?.AddGroup(kvp.Value);
                }
            }

            // Get Orphan groups
            var groups = groupRecords.Values.Where(g => g.Parent == null).ToList<object>();

            // Get orphan documents
            var docRecords = persistenceService
                    .GetAllRecords<HDocumentResponse, IHDocumentResponseRecord>()
                    .Where(d => d.Owner.Equals(userId));
            foreach (var d in docRecords)
            {
                if (d.Action.Equals("delete"))
                    continue;

                var groupDocumentResponse = d.Parent;
                if (groupDocumentResponse == null)
                {
                    groups.Add(d);
                    continue;
                }

                var parentGroup = groupRecords[groupDocumentResponse.Id];
                parentGroup?.AddDocument(d);
            }


            return groups;
        }

        /// <summary>
        /// Walks the tree depth first and files every group, nested ones included, under its id.
        /// Documents in the list are skipped. An id whose list ends with two or more groups is a
        /// duplicated group.
        /// </summary>
        private void GroupGroups(List<object> groups, Dictionary<long, List<HGroupDocumentResponse>> groupedGroups)
        {
            foreach (var o in groups)
            {
                if (o is HGroupDocumentResponse group)
                {
                    var id = group.id;
                    var existing = new List<HGroupDocumentResponse>();
                    if (groupedGroups.ContainsKey(id))
                    {
                        existing = groupedGroups[id];
                    }

                    existing.Add(group);
                    groupedGroups[id] = existing;

                    GroupGroups(group.Groups.ToList<object>(), groupedGroups);
                }

            }
        }
        /// <summary>
        /// Every group with no documents in its subtree is deleted, whether or not its id is
        /// duplicated. Only ids with two or more document-bearing groups are merged. Deletion runs
        /// before merging, so merging only sees groups that hold documents.
        /// </summary>
        private async Task RepairDuplicateGroups(string userId)
        {
            // Get two groups that have same id -> must merge then delete
            // Get all the response groups
            loggingService.LogWithExtra("Repairing db group duplication", new Dictionary<string, string> { { "Action", "GetGroupHierarchy" } });
            var hierarchy = GetGroupHierarchy(userId);

            var groupedGroups = new Dictionary<long, List<HGroupDocumentResponse>>();
            GroupGroups(hierarchy, groupedGroups);

            loggingService.LogWithExtra("Repairing db group duplication", new Dictionary<string, string> { { "Action", "Sorting Duplicates" } });
            var documentGroups = new Dictionary<long, List<HGroupDocumentResponse>>();
            var emptyGroups = new Dictionary<long, List<HGroupDocumentResponse>>();
            foreach (var kvp in groupedGroups)
            {
                var key = kvp.Key;
                var groups = kvp.Value;
                var documents = new List<HGroupDocumentResponse>();
                var empty = new List<HGroupDocumentResponse>();

                foreach (var group in groups)
                {
                    // A group counts as holding documents if it or any nested group has at least
                    // one document.
                    if (GroupContainsDocuments(group))
                        documents.Add(group);
                    else
                        empty.Add(group);
                }

                documentGroups.Add(key, documents);
                emptyGroups.Add(key, empty);
            }

            loggingService.LogWithExtra("Repairing db group duplication", new Dictionary<string, string> { { "Action", "Deleting Duplicates" } });
            foreach (var kvp in emptyGroups)
            {
                var groups = kvp.Value;
                await DeleteGroups(groups);
            }

            loggingService.LogWithExtra("Repairing db group duplication", new Dictionary<string, string> { { "Action", "Merging Groups" } });
            foreach (var kvp in documentGroups)
            {
                var groups = kvp.Value;
                if (groups.Count >= 2)
                {
                    // Merge into one
                    await MergeGroups(groups);
                }
            }

            loggingService.LogWithExtra("Repairing db group duplication", new Dictionary<string, string> { { "Action", "Finished" } });

        }

        /// <summary>
        /// Recursive. It stops at the first group found with documents, and a group with no
        /// documents and no subgroups returns false.
        /// </summary>
        private bool GroupContainsDocuments(HGroupDocumentResponse group)
        {
            if (group.Documents.Count > 0)
                return true;

            foreach (var g in group.Groups)
            {
                if (GroupContainsDocuments(g))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Deletes children before their parent, recursing through the whole subtree, with a 50 ms
        /// pause at each call.
        /// </summary>
        private async Task DeleteGroups(List<HGroupDocumentResponse> groups)
        {
            await Task.Delay(50);
            foreach (var group in groups)
            {
                await DeleteGroups(group.Groups);

                persistenceService.DeleteRecord(group);
            }
        }

        /// <summary>
        /// Deletes the group's remaining subgroups and then the group itself. It runs after
        /// MergeGroups has moved the group's contents into the deepest copy.
        /// </summary>
        private async Task DeleteGroup(HGroupDocumentResponse group)
        {
            await Task.Delay(50);
            await DeleteGroups(group.Groups);

            persistenceService.DeleteRecord(group);
        }

        /// <summary>
        /// Keeps the deepest copy and folds each other copy into it before deleting that copy. The
        /// catch sits outside the loop, so after an error the remaining copies for that id are left
        /// unmerged.
        /// </summary>
        private async Task MergeGroups(List<HGroupDocumentResponse> groups)
        {
            try
            {
                var deepest = DeepestGroup(groups);
                foreach (var group in groups)
                {
                    if (deepest == group)
                        continue;

                    // Bring up documents
                    MergeGroups(deepest, group);
                    // DeleteGroup is awaited before the loop continues, so any exception it raises
                    // is observed here.
                    await DeleteGroup(group);

                }
            }
            catch (Exception ex)
            {
                loggingService.LogException(ex, "Error MergeGroups");
            }
        }


        /// <summary>
        /// Moves group's documents to deepest, saving the document and both groups after each move.
        /// Child groups with the same id in both trees are merged recursively. Child groups found
        /// only under group are moved under deepest. Children present in both stay under group
        /// after their contents are moved, and are deleted with it.
        /// </summary>
        private void MergeGroups(HGroupDocumentResponse deepest, HGroupDocumentResponse group)
        {
            // Snapshots of child ids taken before any move, so groups moved later do not change
            // these lookups.
            var deepestGroups = deepest.Groups.ToDictionary(d => d.id, d => d);
            var groupGroups = group.Groups.ToDictionary(g => g.id, g => g);

            foreach (var document in group.Documents)
            {
                document.Parent = deepest;
                deepest.AddDocument(document);
                group.RemoveDocument(document);

                persistenceService.UpdateRecord(document);
                persistenceService.UpdateRecord(deepest);
                persistenceService.UpdateRecord(group);
            }

            // ToList copies the children because the recursive merge can change the collections
            // being read.
            foreach (var deepestGroup in deepest.Groups.ToList())
            {
                if (groupGroups.ContainsKey(deepestGroup.id))
                {
                    var childGroup = groupGroups[deepestGroup.id];
                    MergeGroups(deepestGroup, childGroup);
                }
            }

            foreach (var childGroup in group.Groups.ToList())
            {
                if (!deepestGroups.ContainsKey(childGroup.id))
                {
                    childGroup.Parent = deepest;
                    deepest.AddGroup(childGroup);
                    group.RemoveGroup( childGroup);

                    persistenceService.UpdateRecord(childGroup);
                    persistenceService.UpdateRecord(deepest);
                    persistenceService.UpdateRecord(group);
                }
            }
        }

        /// <summary>
        /// Picks the group with the greatest subtree depth. Ties keep the earliest, because only a
        /// strictly greater depth replaces it. Starting depth at -1 lets the first group always be
        /// chosen, and an empty list returns null.
        /// </summary>
        private HGroupDocumentResponse DeepestGroup(List<HGroupDocumentResponse> groups)
        {
            var deepestGroup = groups.FirstOrDefault();
            var depth = -1;
            foreach (var group in groups)
            {
                var groupDepth = GetGroupDepth(group, 0);
                if (groupDepth > depth)
                {
                    depth = groupDepth;
                    deepestGroup = group;
                }
            }

            return deepestGroup;
        }

        /// <summary>
        /// Returns the depth of the deepest leaf below the group, counting from the depth passed
        /// in. For example, a leaf gives 0, and a group whose one child is a leaf gives 1. With
        /// several children, maxDepth starting at 0 keeps the largest child result.
        /// </summary>
        private int GetGroupDepth(HGroupDocumentResponse group, int depth)
        {
            if (group.Groups.Count == 0)
                return depth;

            var maxDepth = 0;
            foreach (var childGroup in group.Groups)
            {
                var childGroupDepth = GetGroupDepth(childGroup, depth + 1);
                if (childGroupDepth > maxDepth)
                {
                    maxDepth = childGroupDepth;
                }
            }

            return maxDepth;
        }


        // GUI methods
        private void Message(string message)
        {
            if (this.Reporter == null)
                return;

            this.Reporter.Message(message);
        }

        /// <summary>
        /// Awaits the reporter so progress updates are delivered in order. It returns at once when
        /// no reporter was given.
        /// </summary>
        private async Task Progress(float progress)
        {
            if (this.Reporter == null)
                return;

            await this.Reporter.Progress(progress);
        }
    }

}
