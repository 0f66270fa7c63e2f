/*
 * Keeps the current user's installed documents in one cached list that joins the hierarchical,
 * flat and CrewNet records from the persistence service, and answers lookups, counts and opening
 * positions from it. The list fills on the first read of Documents or on ResetDocuments, which
 * also resets the manual service and rebuilds the tag filter list. The removal methods drop an
 * entry from the cache before deleting its record, so lookups stop returning it. Owner is read
 * from the user service at each call, so new records and owner-filtered queries follow whichever
 * user is current. Opening positions come from the document's SQLite table of contents, queried on
 * a worker thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Docunet.Constants;
using Docunet.External;
using Docunet.Extensions;
using Docunet.Model.AppData.Documents;
using Docunet.Model.DataInterfaces;
using Docunet.Model.Documents;
using Dordetro.Core.Interfaces;
using Dordetro.Core.Model.AppData;
using Dordetro.Core.Services.Interfaces;
using Prism.Logging;

namespace Docunet.Services
{
    /// <summary>
    /// The installed documents of the current user, read from and written to the persistence
    /// service, with the lookups the readers use.
    /// </summary>
    public class DocumentService : IDocumentService
    {
        private readonly IPersistenceService persistenceService;
        private readonly ILoggingService loggingService;
        private readonly IUserService userService;
        private readonly IStorageService storageService;
        private readonly IManualService manualService;

        /// <summary>
        /// Null until the first read of Documents or a ResetDocuments. Forget and
        /// BuildDocumentFilterList use it with null checks, so a removal or a filter rebuild made
        /// before any load does not trigger one.
        /// </summary>
        private List<IDocument> documents;

        public DocumentService(IPersistenceService persistenceService, ILoggingService loggingService, IUserService userService,
            IStorageService storageService, IManualService manualService)
        {
            this.persistenceService = persistenceService;
            this.loggingService = loggingService;
            this.userService = userService;
            this.storageService = storageService;
            this.manualService = manualService;
        }

        /// <summary>
        /// Raised after each rebuild of DocumentFilters, even when the set of tag names is
        /// unchanged.
        /// </summary>
        public event EventHandler DocumentFilterChanged;

        public List<IDocument> Documents
        {
            get
            {
                // A read while nothing is loaded runs the full ResetDocuments, so it also resets
                // the manual service and rebuilds the filters as a side effect.
                if (documents == null)
                {
                    ResetDocuments();
                }
                return documents;
            }
        }

        /// <summary>
        /// This list object is also the lock BuildDocumentFilterList takes, so it is only cleared
        /// and refilled, never replaced.
        /// </summary>
        public List<DocumentFilterItem> DocumentFilters { get; } = new List<DocumentFilterItem>();

        /// <summary>
        /// Read on every use, so after a user switch new records and the parameterless queries
        /// follow the new user without any reset here.
        /// </summary>
        private string Owner => userService.CurrentUserId;

        /// <summary>
        /// Each factory sets a fresh GUID string as Id and the current owner. Because Id is already
        /// set, a later SaveDocument on the result calls UpdateRecord, not CreateRecord.
        /// </summary>
        public Document CreateNewDocument() => new Document { Id = Guid.NewGuid().ToString(), Owner = Owner };
        public DocumentResponse CreateNewDocumentResponse() => new DocumentResponse { Id = Guid.NewGuid().ToString(), Owner = Owner };
        public HDocument CreateNewHDocument() => new HDocument { Id = Guid.NewGuid().ToString(), Owner = Owner };
        public HDocumentResponse CreateNewHDocumentResponse() => new HDocumentResponse { Id = Guid.NewGuid().ToString(), Owner = Owner };
        public CrewNetDocument CreateNewCrewNetDocument() => new CrewNetDocument { Id = Guid.NewGuid().ToString(), Owner = Owner };
        public CrewNetDocumentResponse CreateCrewNetDocumentResponse() => new CrewNetDocumentResponse { Id = Guid.NewGuid().ToString(), Owner = Owner };

        public bool SaveDocument<T>(T document) where T : AppDataBase
        {
            // A null or empty Id chooses CreateRecord; any other Id chooses UpdateRecord. The
            // result is whatever that persistence call reports.
            return string.IsNullOrEmpty(document.Id) ? persistenceService.CreateRecord(document) : persistenceService.UpdateRecord(document);
        }

        public bool SaveDocuments<T>(IList<T> document) where T : AppDataBase
        {
            // All stops at the first false, so items after a failed save are not saved. An empty
            // list returns true.
            return document.All(SaveDocument);
        }

        /// <summary>
        /// Returns every stored record of the type for all owners, unlike the GetSaved methods,
        /// which filter on Owner.
        /// </summary>
        public IList<Document> GetAllDocuments() => persistenceService.GetAllRecords<Document, IDocumentRecord>();
        public IList<HDocument> GetAllHDocuments() => persistenceService.GetAllRecords<HDocument, IHDocumentRecord>();
        public IList<CrewNetDocument> GetAllCrewNetDocuments() => persistenceService.GetAllRecords<CrewNetDocument, ICrewNetDocumentRecord>();

        public IList<Document> GetSavedDocuments() => GetSavedDocuments(Owner);
        /// <summary>
        /// The parameterless overloads pass the current user; these overloads let a caller read
        /// another owner's records.
        /// </summary>
        public IList<Document> GetSavedDocuments(string owner) => persistenceService.GetRecords<Document>(d => d.Owner == owner);
        public IList<HDocument> GetSavedHDocuments() => GetSavedHDocuments(Owner);
        public IList<HDocument> GetSavedHDocuments(string owner) => persistenceService.GetRecords<HDocument>(d => d.Owner == owner);
        public IList<CrewNetDocument> GetSavedCrewNetDocuments() => GetSavedCrewNetDocuments(Owner);
        public IList<CrewNetDocument> GetSavedCrewNetDocuments(string owner) => persistenceService.GetRecords<CrewNetDocument>(d => d.Owner == owner);
        public IList<HGroupDocumentResponse> GetHGroupResponses() => GetHGroupResponses(Owner);
        public IList<HGroupDocumentResponse> GetHGroupResponses(string owner) => persistenceService.GetRecords<HGroupDocumentResponse>(g => g.Owner == owner);
        public IList<DocumentUpdateHistory> GetUpdateHistory() => GetUpdateHistory(Owner);
        public IList<DocumentUpdateHistory> GetUpdateHistory(string owner) => persistenceService.GetRecords<DocumentUpdateHistory>(h => h.Owner == owner);

        /// <summary>
        /// Forget always returns true, so the delete always runs and the result is the persistence
        /// delete's.
        /// </summary>
        public bool Remove(Document document) => Forget(document) && persistenceService.DeleteRecord(document);

        /// <summary>
        /// The document's response record goes with it; its groups stay.
        /// </summary>
        public bool Remove(HDocument document)
        {
            // The response record is deleted only when Contents holds a response of the matching
            // type. Its delete result does not change the return value.
            if (document.Contents is HDocumentResponse response)
            {
                persistenceService.DeleteRecord(response);
            }
            return Forget(document) && persistenceService.DeleteRecord(document);
        }

        public bool Remove(CrewNetDocument document)
        {
            if (document.Contents is CrewNetDocumentResponse response)
            {
                persistenceService.DeleteRecord(response);
            }
            return Forget(document) && persistenceService.DeleteRecord(document);
        }

        public bool Remove(DocumentUpdateHistory history) => persistenceService.DeleteRecord(history);
        public bool Remove(HGroupDocumentResponse response) => persistenceService.DeleteRecord(response);

        /// <summary>
        /// Removes every cached entry equal to the document, if the cache is loaded. It always
        /// returns true so it can head the &amp;&amp; chain in the Remove methods.
        /// </summary>
        private bool Forget(IDocument document)
        {
            documents?.RemoveAll(d => d.Equals(document));
            return true;
        }

        public IDocument GetDocument(string code, string revisionId)
        {
            // An exact match on both code and revision; null when no cached document has them.
            return Documents.FirstOrDefault(d => d.Code == code && d.RevisionId == revisionId);
        }

        /// <summary>
        /// The most recently installed revision of the code.
        /// </summary>
        public IDocument GetDocument(string code)
        {
            // For example, two revisions of one code installed on different days give the one
            // installed later. Null when the code is not cached.
            return Documents.Where(d => d.Code == code).OrderByDescending(d => d.LastInstalled).FirstOrDefault();
        }

        public IDocument GetBranding()
        {
            // The first cached document with the branding code, whatever its revision.
            return Documents.FirstOrDefault(d => d.Code == DocunetConstants.BrandingCode);
        }

        public T GetDocument<T>(string id)
        {
            // A null or empty id returns default(T) without touching the cache or the store.
            if (string.IsNullOrEmpty(id))
            {
                return default(T);
            }
            // Searches the cached list first, then stored hierarchical, CrewNet and flat records
            // in that order. The first non-null result wins even when it is not a T.
            object found = Documents.OfType<AppDataBase>().FirstOrDefault(d => d.Id == id)
                ?? (object)persistenceService.GetRecordById<HDocument, IHDocumentRecord>(id)
                ?? (object)persistenceService.GetRecordById<CrewNetDocument, ICrewNetDocumentRecord>(id)
                ?? persistenceService.GetRecordById<Document, IDocumentRecord>(id);
            // A record that is found but is not a T gives default(T); the search does not go on to
            // the later stores.
            return found is T typed ? typed : default(T);
        }

        /// <summary>
        /// Uses the same lookup order as GetDocument&lt;T&gt;, with the result typed to IDocument.
        /// </summary>
        public IDocument GetDocumentByPrimaryKey(string id) => GetDocument<IDocument>(id);

        /// <summary>
        /// Reloads the current user's documents (hierarchical, flat and CrewNet) and the manual
        /// service's lists.
        /// </summary>
        public void ResetDocuments()
        {
            // Owner is read once, so all three queries use the same user even if the current user
            // changes during the reload.
            var owner = Owner;
            // The list is filled in a local and then assigned whole, so readers of Documents see
            // either the old list or the complete new one. The order is hierarchical, flat, then
            // CrewNet, and the FirstOrDefault lookups return the earliest match in that order.
            var list = new List<IDocument>();
            list.AddRange(GetSavedHDocuments(owner));
            list.AddRange(GetSavedDocuments(owner));
            list.AddRange(GetSavedCrewNetDocuments(owner));
            documents = list;
            // Filters are rebuilt after the assignment because BuildDocumentFilterList reads the
            // documents field.
            manualService.ResetDocuments();
            BuildDocumentFilterList();
        }

        public void ProcessDocumentTokens()
        {
            // Going through Documents loads the cache first if it is empty; only hierarchical
            // documents are visited.
            foreach (var document in Documents.OfType<HDocument>())
            {
                UpdateDocumentsReadAndSignStatusFromTokens(document);
            }
        }

        public void UpdateDocumentsReadAndSignStatusFromTokens(HDocument hdocument)
        {
            hdocument.ReadAndSignColourChange();
        }

        /// <summary>
        /// Older revisions of the code are marked as having an update.
        /// </summary>
        public void UpdateDocuments(string code, string revisionId)
        {
            // Flags every cached hierarchical document of the code whose revision differs from the
            // given one. Passing the installed revision therefore flags all the other revisions
            // and leaves that one alone.
            foreach (var document in Documents.OfType<HDocument>().Where(d => d.Code == code && d.RevisionId != revisionId))
            {
                document.NextAction = DocunetConstants.UpdateFlag;
                document.NotifyUpdateAvailable();
            }
        }

        public void RemoveDocument(string code, string revisionId)
        {
            // Reads the store for the current user, not the cache. Each Remove also drops the
            // match from the cache and deletes its response record.
            foreach (var document in GetSavedHDocuments().Where(d => d.Code == code && d.RevisionId == revisionId))
            {
                Remove(document);
            }
        }

        /// <summary>
        /// One entry per tag of the installed documents.
        /// </summary>
        public void BuildDocumentFilterList()
        {
            // Computed outside the lock. Example: tags "b", "a", "b" and "" give "a", "b".
            // Documents whose Response is not an HDocumentResponse contribute no tags, and an
            // unloaded cache gives an empty list.
            var names = documents?.OfType<HDocument>().SelectMany(d => (d.Response as HDocumentResponse)?.Tags ?? new Tag[0]).Select(t => t.Name)
                .Where(n => !string.IsNullOrEmpty(n)).Distinct().OrderBy(n => n).ToList() ?? new List<string>();
            // Installs that end together may rebuild the list at the same time.
            lock (DocumentFilters)
            {
                // Ticks are carried over by name. A tag still present keeps its checked state, a
                // tag that is gone loses it, and a new tag starts unchecked.
                var checkedNames = DocumentFilters.Where(f => f.IsChecked).Select(f => f.Name).ToList();
                DocumentFilters.Clear();
                DocumentFilters.AddRange(names.Select(n => new DocumentFilterItem { Name = n, IsChecked = checkedNames.Contains(n) }));
            }
            // Raised after the lock is released.
            DocumentFilterChanged?.Invoke(this, EventArgs.Empty);
        }

        public int GetMandatoryReadAndSignCount()
        {
            // Counts hierarchical documents whose response is marked mandatory read and that are
            // not yet read.
            return Documents.OfType<HDocument>().Count(d => d.Response != null && d.Response.MandatoryRead && !d.DocumentIsRead);
        }

        public int GetCrewNetUnReadDocumentsCount()
        {
            // A CrewNet notice counts as unread while its dateRead string is null or empty.
            return Documents.OfType<CrewNetDocument>().Count(d => string.IsNullOrEmpty(d.dateRead));
        }

        /// <summary>
        /// The page and anchor to open: the section of the anchor, else the first section of the
        /// table of contents (AnchorNotFound when an anchor was asked for).
        /// </summary>
        public Task<DocumentLocation> GetIntialAnchorAndFileForDocument(IDocument document, string anchor)
        {
            // The work, including opening and querying the SQLite file, runs on the thread pool;
            // the returned task carries the location.
            return Task.Run(() =>
            {
                // CrewNet notices skip the database: the anchor is the document code and the file
                // is the response's update file name.
                if (document.IsCrewNet())
                {
                    return new DocumentLocation { Anchor = document.Code, FileName = document.Response.UpdateFileName };
                }
                if (document.IsBranding())
                {
                    // Branding uses its fixed path and the requested anchor, or an empty anchor
                    // when none was given.
                    return new DocumentLocation { Anchor = anchor ?? string.Empty, FileName = DocunetConstants.BrandingPath };
                }

                // The connection is opened per call and disposed by the using block on every
                // return path.
                var path = storageService.GetAbsolutePathOfManualSqLite(document.Code, document.RevisionId);
                using (var database = new SQLiteConnection(path, nameof(GetIntialAnchorAndFileForDocument)))
                {
                    // An anchor is tried as a table-of-contents section first and then in the
                    // anchor table, so when both hold it the section wins.
                    if (!string.IsNullOrEmpty(anchor))
                    {
                        var section = database.Query<TableContentSection>("select * from toc_section where toc_section.anchor is ? limit 1", anchor).FirstOrDefault();
                        if (section != null)
                        {
                            return new DocumentLocation(section);
                        }
                        var anchorRow = database.Query<AnchorTable>("select * from anchor_table where anchor_table.anchor is ? limit 1", anchor).FirstOrDefault();
                        if (anchorRow != null)
                        {
                            return new DocumentLocation { Anchor = anchorRow.Anchor, FileName = anchorRow.Filename };
                        }
                    }
                    // Fallback to the root section with the lowest sort_key, which is null when
                    // the table is empty. The flag passed with it is true only when an anchor was
                    // requested and found in neither table.
                    var first = database.Query<TableContentSection>("select * from toc_section where toc_section.parent is null order by toc_section.sort_key limit 1").FirstOrDefault();
                    loggingService.LogWithExtra("Initial position", new Dictionary<string, string> { { "code", document.Code }, { "anchor", anchor ?? string.Empty } }, Category.Debug, Priority.Low);
                    return new DocumentLocation(first, !string.IsNullOrEmpty(anchor));
                }
            });
        }
    }
}
