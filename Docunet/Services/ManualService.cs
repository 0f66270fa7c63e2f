/*
 * Keeps the current user's installed documents in memory: one list holding both HDocument and
 * CrewNetDocument records, a separate CrewNet list, and a dictionary keyed by code and revision,
 * all rebuilt from the store by ResetDocuments. Adding, saving and removing go through the
 * persistence service, and adds and deletes are recorded in update history except for the BRANDING
 * document. Page index, page count and audience filters are read from each manual's own SQLite
 * database, located by code and revision. Installs are handed to the IDocunetManualService,
 * fetched from the container on use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Docunet.External;
using Docunet.Model.AppData.Documents;
using Docunet.Model.DataInterfaces;
using Docunet.Model.Documents;
using Newtonsoft.Json;
using Prism.Logging;
using Dordetro.Core.Interfaces;
using Dordetro.Core.Services.Interfaces;

namespace Docunet.Services
{
    public class ManualService : IManualService
    {
        private readonly IPersistenceService persistenceService;
        private readonly ILoggingService loggingService;
        private readonly IUpdateHistoryService updateHistoryService;
        private readonly IUserService knownUserService;
        private readonly IStorageService storageService;

        /// <summary>
        /// Holds HDocument and CrewNetDocument entries together; ResetDocuments replaces the list,
        /// and AddDocument does not add to it.
        /// </summary>
        private List<IDocument> documents = new List<IDocument>();
        private List<CrewNetDocument> crewNetDocuments = new List<CrewNetDocument>();
        /// <summary>
        /// The key is Code + "-" + RevisionId, so code "MAN" with revision "5" gives "MAN-5";
        /// RemoveDocument builds the same key.
        /// </summary>
        private Dictionary<string, IDocument> documentDictionary = new Dictionary<string, IDocument>();

        public ManualService(
            IPersistenceService persistence,
            ILoggingService loggingService,
            IUpdateHistoryService updateHistoryService,
            IUserService knownUserService,
            IStorageService storageService)
        {
            persistenceService = persistence;
            this.loggingService = loggingService;
            this.updateHistoryService = updateHistoryService;
            this.knownUserService = knownUserService;
            this.storageService = storageService;
        }

        /// <summary>
        /// These expose the live fields. Because ResetDocuments assigns new collections, a
        /// reference taken earlier does not reflect later reloads.
        /// </summary>
        public IList<IDocument> Documents => documents;

        public IList<CrewNetDocument> CrewNetDocuments => crewNetDocuments;

        public IDictionary<string, IDocument> DocumentDictionary => documentDictionary;

        public void AddDeletedDocumentToUpdateHistory(IDocument document)
        {
            // The BRANDING document is kept out of update history.
            if (document.Code != "BRANDING")
            {
                updateHistoryService.AddDeleteHistoryEvent(document);
            }
        }

        public HDocument AddDocument(IDocument oldDocument, IDocumentResponse response)
        {
            loggingService.LogWithExtra("Creating new record in database", new Dictionary<string, string>() { { "code", response.Code } }, Category.Debug, Priority.Medium);

            // The new HDocument gets a fresh Id and the current user as owner, while its
            // timestamps and checksum come from oldDocument. It is marked Changed and not
            // favourite.
            HDocument document;

            // A DocumentResponse is stored as JSON inside a new HDocumentResponse; ignoring
            // reference loops lets objects that point back at each other serialize instead of
            // throwing.
            if (response is DocumentResponse)
            {
                DocumentResponse userDocResponse = response as DocumentResponse;
                string json = JsonConvert.SerializeObject(userDocResponse, Formatting.None, new JsonSerializerSettings()
                {
                    ReferenceLoopHandling = ReferenceLoopHandling.Ignore
                });

                // The wrapper takes its owner from oldDocument, not from the current user.
                HDocumentResponse hResponse = new HDocumentResponse()
                {
                    Id = Guid.NewGuid().ToString(),
                    JSON = json,
                    Owner = oldDocument.Owner
                };

                document = new HDocument()
                {
                    Id = Guid.NewGuid().ToString(),
                    Owner = knownUserService.CurrentUserId,
                    Code = response.Code,
                    RevisionId = response.RevisionId,
                    Favourite = false,
                    LastDownloaded = oldDocument.LastDownloaded,
                    Created = oldDocument.Created,
                    LastInstalled = oldDocument.LastInstalled,
                    Changed = true,
                    Contents = hResponse,
                    Checksum = oldDocument.Checksum,
                };
                persistenceService.CreateRecord(document);
            }
            else
            {
                // Contents is the response only when it is an HDocumentResponse; otherwise it is
                // null.
                document = new HDocument()
                {
                    Id = Guid.NewGuid().ToString(),
                    Owner = knownUserService.CurrentUserId,
                    Code = response.Code,
                    RevisionId = response.RevisionId,
                    Favourite = false,
                    LastDownloaded = oldDocument.LastDownloaded,
                    Created = oldDocument.Created,
                    LastInstalled = oldDocument.LastInstalled,
                    Changed = true,
                    Contents = response as HDocumentResponse,
                    Checksum = oldDocument.Checksum,
                };


                // Before insertion, the response's parent chain is relinked to stored group
                // instances so that the new document points at existing groups.
                IList<HGroupDocumentResponse> groupResponses = persistenceService.GetAllRecords<HGroupDocumentResponse, IHGroupDocumentResponseRecord>();
                AddGroupsToDB(document.Contents as HDocumentResponse, groupResponses);

                persistenceService.CreateRecord(document);
            }

            // Install history skips BRANDING and responses whose Action is "metadata". The
            // in-memory lists stay unchanged until ResetDocuments runs.
            if (!"BRANDING".Equals(response.Code) && response.Action != "metadata") {
                updateHistoryService.AddInstallHistoryEvent(document);
            }
            return document;
        }

        public bool DeleteResponse(DocumentResponse response)
        {
            try
            {
                // Any exception from the delete is logged and reported as false instead of being
                // thrown.
                persistenceService.DeleteRecord(response);
                return true;
            }
            catch (Exception e)
            {
                loggingService.LogException(e, "Unable to delete response");
                return false;
            }
        }

        public IDocument GetDocument(string code, string currentUserDeviceId, string revisionId)
        {
            // Searches the in-memory list by code and revision; returns null when nothing matches.
            return Documents.Where(d => d.Code == code && d.RevisionId == revisionId).FirstOrDefault();
        }

        public IList<HGroupDocumentResponse> GetHDocumentResponse()
        {
            // Returns every stored group response, with no owner filter.
            return persistenceService.GetAllRecords<HGroupDocumentResponse, IHGroupDocumentResponseRecord>();
        }

        public HGroupDocumentResponse GetHDocumentResponseForGroup(HGroupDocumentResponse group)
        {
            // Looks the group up again in the store by its Id.
            return persistenceService.GetRecordById<HGroupDocumentResponse, IHGroupDocumentResponseRecord>(group.Id);
        }

        public IList<HGroupDocumentResponse> GetHDocumentResponses()
        {
            return persistenceService.GetAllRecords<HGroupDocumentResponse, IHGroupDocumentResponseRecord>();
        }

        public IList<CrewNetDocument> GetUnreadCrewNetDocuments()
        {
            // A null or empty dateRead counts as unread.
            return CrewNetDocuments.Where(d => string.IsNullOrEmpty(d.dateRead)).ToList();
        }

        public PageTable GetIndexForPage(IDocument document, string fileName)
        {
            PageTable pageResult = null;
            try
            {
                // CrewNet documents are not looked up here, so they yield null.
                if (!(document is CrewNetDocument))
                {

                    loggingService.LogWithExtra("Getting page index", new Dictionary<string, string>() { { "filename", fileName } }, Category.Debug, Priority.Low);

                    // The manual's database is located by its response's code and revision.
                    string databasePath = storageService.GetAbsolutePathOfManualSqLite(document.Response.Code, document.Response.RevisionId);

                    using (SQLiteConnection database = new SQLiteConnection(databasePath, $"{nameof(GetIndexForPage)}"))
                    {                 
                        if (database == null)
                        {
                            throw new Exception("null connection returned from SQLiteConnection");
                        }

                        // A "_search" marker is removed before the lookup, so "intro_search.html"
                        // becomes "intro.html"; Replace removes every occurrence.
                        if (fileName.Contains("_search"))
                        {
                            string trimmedFileName = fileName.Replace("_search", string.Empty);

                            // Doubling single quotes keeps the name inside the SQL string literal;
                            // the first matching row, or null, is returned.
                            pageResult = database.Query<PageTable>(
                                    $"select * from page_table where page_table.filename is '{trimmedFileName.Replace("'", "''")}'").FirstOrDefault();
                        }
                        else
                        {
                            pageResult = database.Query<PageTable>(
                               $"select * from page_table where page_table.filename is '{fileName.Replace("'", "''")}'").FirstOrDefault();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure is logged, and the method returns null.
                loggingService.LogException(ex, "Issue getting page index");
            }

            return pageResult;
        }

        public long GetPageCountForDocument(IDocument document, string fileName)
        {
            IDocumentResponse response = document.Response;
            // Uses the response's code and revision. Unlike GetIndexForPage, nothing is caught
            // here, so open or query failures reach the caller.
            string databasePath = storageService.GetAbsolutePathOfManualSqLite(response.Code, response.RevisionId);

            int pageCount = 0;

            using (SQLiteConnection database = new SQLiteConnection(databasePath, $"{nameof(GetPageCountForDocument)}"))
            {
                // The count is the number of rows in page_table.
                pageCount = database.GetRowCount("page_table");
            }

            return  pageCount;
        }

        public IList<FilterList> GetAudienceFiltersForDocument(IDocument document)
        {
            // Here the path comes from the document's own code and revision rather than from its
            // response.
            string databasePath = storageService.GetAbsolutePathOfManualSqLite(document.Code, document.RevisionId);

            IList<FilterList> list = null;

            using (SQLiteConnection database = new SQLiteConnection(databasePath, $"{nameof(GetAudienceFiltersForDocument)}"))
            {
                list = database.Query<FilterList>("select * from filter_list");
            }

            // A null query result becomes an empty list, so callers get an empty list rather than
            // null.
            return list ?? new List<FilterList>();
        }


        public IList<HDocument> GetUnreadDocuments()
        {
            // Returns only HDocuments whose response is flagged MandatoryRead and not yet read;
            // CrewNet entries are excluded.
            return Documents.OfType<HDocument>().Where(d => d.Response != null && d.Response.MandatoryRead && !d.DocumentIsRead).ToList();
        }

        /// <summary>
        /// Reloads the current user's documents and notices from the store.
        /// </summary>
        public void ResetDocuments()
        {
            string owner = knownUserService.CurrentUserId;
            // HDocuments come first and CrewNet documents are appended; in the dictionary, a later
            // entry with the same code-revision key overwrites an earlier one.
            documents = new List<IDocument>(persistenceService.GetRecords<HDocument>(d => d.Owner == owner));
            crewNetDocuments = persistenceService.GetRecords<CrewNetDocument>(d => d.Owner == owner).ToList();
            documents.AddRange(crewNetDocuments);
            documentDictionary = new Dictionary<string, IDocument>();
            foreach (IDocument document in documents)
            {
                documentDictionary[document.Code + "-" + document.RevisionId] = document;
            }
        }

        public System.Threading.Tasks.Task<bool> InstallDocumentAsync(IDocumentResponse update, PCLStorage.IFile tempFile)
        {
            return DocunetManualService.InstallDocumentAsync(update, tempFile);
        }

        public System.Threading.Tasks.Task<bool> InstallBrandingAsync(IDocumentResponse branding, PCLStorage.IFile file)
        {
            // Branding goes through the same install call as any other document.
            return DocunetManualService.InstallDocumentAsync(branding, file);
        }

        /// <summary>
        /// The install service depends on this one, so it is taken from the container when needed.
        /// </summary>
        private IDocunetManualService DocunetManualService => (IDocunetManualService)Prism.PrismApplicationBase.Current.Container.Resolve(typeof(IDocunetManualService));

        public bool UpdateDocuments(string code, string revisionId)
        {
            // Reloads from the store, then reports whether the given code and revision is now
            // present.
            ResetDocuments();
            return documents.Any(d => d.Code == code && d.RevisionId == revisionId);
        }

        public bool SaveDocument(IDocument document)
        {
            // Dispatches by runtime type to the matching update; an unrecognised type returns
            // false without storing anything.
            switch (document)
            {
                case HDocument hDocument:
                    return SaveDocument(hDocument);
                case CrewNetDocument crewNetDocument:
                    return SaveDocument(crewNetDocument);
                case Document flat:
                    return persistenceService.UpdateRecord(flat);
                default:
                    return false;
            }
        }

        public bool SaveDocument(HDocument document) => persistenceService.UpdateRecord(document);

        public bool SaveDocument(CrewNetDocument document) => persistenceService.UpdateRecord(document);

        /// <summary>
        /// Stores the response on the installed document of the same code and revision, or as a new
        /// document.
        /// </summary>
        public IDocument SaveDocument(IDocumentResponse document)
        {
            // Searches the store, not the in-memory list, for the current user's document with
            // this code and revision.
            HDocument existing = persistenceService.GetRecords<HDocument>(d => d.Owner == knownUserService.CurrentUserId && d.Code == document.Code && d.RevisionId == document.RevisionId).FirstOrDefault();
            if (existing == null)
            {
                // The placeholder gets the current time as its created, downloaded and installed
                // dates. AddDocument copies these onto the record it inserts and may add an
                // install history event.
                DateTimeOffset now = DateTimeOffset.Now;
                return AddDocument(new HDocument { Owner = knownUserService.CurrentUserId, Created = now, LastDownloaded = now, LastInstalled = now }, document);
            }
            // An existing record keeps its Id and dates, and Contents takes the response only when
            // it is an HDocumentResponse, else null. This path does no group relinking and adds no
            // history event.
            existing.Contents = document as HDocumentResponse;
            persistenceService.UpdateRecord(existing);
            return existing;
        }

        public bool RemoveDocument(string docCode, string docRevisionId)
        {
            // Looks in the in-memory list; returns false when no document matches.
            IDocument document = Documents.FirstOrDefault(d => d.Code == docCode && d.RevisionId == docRevisionId);
            return document != null && RemoveDocument(document);
        }

        public bool RemoveDocument(IDocument document)
        {
            // The in-memory entries are dropped before any delete, whatever the store later
            // returns.
            documents.Remove(document);
            documentDictionary.Remove(document.Code + "-" + document.RevisionId);
            switch (document)
            {
                case HDocument hDocument:
                    // The stored contents are deleted first, and only the document delete decides
                    // the result.
                    persistenceService.DeleteRecord(hDocument.Contents as HDocumentResponse);
                    return persistenceService.DeleteRecord(hDocument);
                case CrewNetDocument crewNetDocument:
                    crewNetDocuments.Remove(crewNetDocument);
                    return persistenceService.DeleteRecord(crewNetDocument);
                default:
                    return persistenceService.DeleteRecord(document as Document);
            }
        }

        public bool RemoveGroup(HGroupDocumentResponse group) => persistenceService.DeleteRecord(group);

        /// <summary>
        /// Removes the group, then each parent left with no documents or groups.
        /// </summary>
        public bool RemoveParent(HGroupDocumentResponse group)
        {
            // The parent is captured before deletion, then checked for remaining child groups or
            // document responses; if it is empty, it is removed the same way. For chain A > B > C,
            // removing C empties B and removing B empties A, so all three go. Only the first
            // group's delete result is returned.
            HGroupDocumentResponse parent = group.Parent as HGroupDocumentResponse;
            bool removed = RemoveGroup(group);
            if (parent != null
                && !persistenceService.GetRecords<HGroupDocumentResponse>(g => g.Parent?.Id == parent.Id).Any()
                && !persistenceService.GetRecords<HDocumentResponse>(r => r.Parent?.Id == parent.Id).Any())
            {
                RemoveParent(parent);
            }
            return removed;
        }

        public bool SaveGroup(HGroupDocumentResponse group) => persistenceService.UpdateRecord(group);

        public IList<CrewNetDocumentResponse> CrewNetResponses()
        {
            // Returns only the current user's CrewNet responses.
            return persistenceService.GetRecords<CrewNetDocumentResponse>(r => r.Owner == knownUserService.CurrentUserId);
        }

        private void AddGroupsToDB(IHGroupResponse response, IList<HGroupDocumentResponse> allGroupResponses)
        {
            // Walks up the parent chain without writing anything, and a null parent ends the walk.
            // The first link pointing at a stored group, matched by Id, is replaced with the
            // stored instance. For response > G2 > G1 with only G1 stored, G2.Parent becomes the
            // stored G1 and response.Parent stays G2.
            HGroupDocumentResponse responseParent = response.Parent;
            if (responseParent == null)
            {
                return;
            }

            HGroupDocumentResponse parent = allGroupResponses.Where(g => g.Id.Equals(responseParent.Id)).FirstOrDefault();

            if (parent != null)
            {
                response.Parent = parent;
            }
            else
            {
                AddGroupsToDB(responseParent, allGroupResponses);
            }
        }
    }
}
