/*
 * Copies each kind of old Realm record into a new V2 object with a fresh GUID Id and writes the
 * copies to the same Realm, and offers matching methods that remove the old records. Each Migrate
 * method first builds all its copies in memory through a private Copy method and then adds them
 * inside a single Realm.Write transaction; profiles are the exception and get one transaction
 * each. Five public dictionaries cache copied documents and responses by a natural key, so later
 * copies link to the same V2 instance instead of creating another. Tab histories find their
 * documents only through these caches, so documents and CrewNet documents must be migrated before
 * tabs, and ClearForNewProfile empties the caches between profiles. Failures on single objects are
 * logged through the logging service and skipped rather than thrown.
 */
using Docunet.Model.OldRealmData;
using Docunet.Model.RealmData;
using Docunet.ViewModels;
using Prism.Logging;
using Realms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dordetro.Core.Model.Authentication;
using Dordetro.Core.Model.Realm;
using Dordetro.Core.Model.Realm.Old;
using Dordetro.Core.Services.Interfaces;

namespace Docunet.Services {
    public class TableMigratorService : ITableMigratorService {
        /// <summary>
        /// Cache of copied group responses keyed by their JSON text. CopyGroupResponse fills it for
        /// every level of a parent chain, so two responses sharing a parent end up pointing at one
        /// HGroupDocumentResponseV2.
        /// </summary>
        public Dictionary<string, HGroupDocumentResponseV2> GroupResponses { get; } = new Dictionary<string, HGroupDocumentResponseV2>();
        /// <summary>
        /// Cache of copied document responses keyed by JSON. A document whose Contents has the same
        /// JSON as an already copied response reuses that copy, which is how MigrateHDocuments
        /// links to responses made by MigrateHDocumentResponses, and the reverse.
        /// </summary>
        public Dictionary<string, HDocumentResponseV2> Responses { get; } = new Dictionary<string, HDocumentResponseV2>();
        /// <summary>
        /// Cache of copied CrewNet responses keyed by the old id as a string, shared between
        /// CopyCNResponses and the Contents of CopyCNDocuments.
        /// </summary>
        public Dictionary<string, CrewNetDocumentResponseV2> CNResponses { get; } = new Dictionary<string, CrewNetDocumentResponseV2>();
        /// <summary>
        /// Copied documents keyed as Code, a hyphen and RevisionId, so Code "A1" with RevisionId 4
        /// is stored under "A1-4". CopyTabHistory rebuilds the same key to find a tab history's
        /// document.
        /// </summary>
        public Dictionary<string, HDocumentV2> Documents { get; } = new Dictionary<string, HDocumentV2>();
        /// <summary>
        /// Copied CrewNet documents keyed by the old id as a string, read by CopyTabHistory to
        /// relink tab histories.
        /// </summary>
        public Dictionary<string, CrewNetDocumentV2> CNDocuments { get; } = new Dictionary<string, CrewNetDocumentV2>();

        private readonly ILoggingService loggingService;
        private readonly Dordetro.Core.Interfaces.IPersistenceService persistenceService;

        /// <summary>
        /// Both dependencies are stored as given; the Realm is read from persistenceService on each
        /// use rather than captured here.
        /// </summary>
        public TableMigratorService(Dordetro.Core.Interfaces.IPersistenceService persistenceService,
            ILoggingService loggingService) {
            this.persistenceService = persistenceService;
            this.loggingService = loggingService;
        }

        public IMigrationReporter Reporter { get; set; }

        /// <summary>
        /// Casts the persistence service's database to a Realm on every access. Each Write, Add and
        /// Remove below goes through this property, and a database that is not a Realm makes the
        /// cast throw.
        /// </summary>
        public Realm Realm => (Realm)persistenceService.GetUnderlyingDatabase();

        /// <summary>
        /// Like every Migrate and Delete method here it contains no await, so all its work runs
        /// synchronously before the returned task completes. Copies are built outside the
        /// transaction and the Write then adds all of them; an exception escaping the lambda, as
        /// opposed to one SafeAdd catches, leaves none of them committed.
        /// </summary>
        public async Task MigrateCrewNetDocuments(IQueryable<CrewNetDocument> crewNetDocumentToMigrate) {
            List<CrewNetDocumentV2> newCrewNetDocuments = CopyCNDocuments(crewNetDocumentToMigrate);
            Realm.Write(() => {
                foreach (CrewNetDocumentV2 newDocument in newCrewNetDocuments) {
                    SafeAdd(newDocument);
                }
            });
        }

        /// <summary>
        /// Responses already created as Contents by an earlier CopyCNDocuments call come back from
        /// CNResponses rather than being copied a second time.
        /// </summary>
        public async Task MigrateCrewNetDocumentResponses(IQueryable<CrewNetDocumentResponse> crewnetResponsesToMigrate) {
            List<CrewNetDocumentResponseV2> newCrewNetResponses = CopyCNResponses(crewnetResponsesToMigrate);
            Realm.Write(() => {
                foreach (CrewNetDocumentResponseV2 newResponse in newCrewNetResponses) {
                    SafeAdd(newResponse);
                }
            });
        }

        /// <summary>
        /// Each response brings its chain of parent group responses through CopyResponse, and those
        /// parents are stored together with it when it is added.
        /// </summary>
        public async Task MigrateHDocumentResponses(IQueryable<HDocumentResponse> documentResponsesToMigrate) {
            List<HDocumentResponseV2> newResponses = CopyResponses(documentResponsesToMigrate);
            Realm.Write(() => {
                foreach (HDocumentResponseV2 newResponse in newResponses) {
                    SafeAdd(newResponse);
                }
            });
        }

        /// <summary>
        /// Contents already in the Responses cache are reused; any not cached yet are copied here
        /// and added together with their documents.
        /// </summary>
        public async Task MigrateHDocuments(IQueryable<HDocument> hDocumentsToMigrate) {
            List<HDocumentV2> newDocuments = CopyDocument(hDocumentsToMigrate);
            Realm.Write(() => {
                foreach (HDocumentV2 newDocument in newDocuments) {
                    SafeAdd(newDocument);
                }
            });
        }

        /// <summary>
        /// Group responses already copied as parents of document responses are returned from the
        /// GroupResponses cache instead of being duplicated.
        /// </summary>
        public async Task MigrateHGroupDocResponses(IQueryable<HGroupDocumentResponse> groupDocumentResponsesToMigrate) {
            List<HGroupDocumentResponseV2> newGroupResponses = CopyGroupResponses(groupDocumentResponsesToMigrate);
            Realm.Write(() => {
                foreach (HGroupDocumentResponseV2 newGroupResponse in newGroupResponses) {
                    SafeAdd(newGroupResponse);
                }
            });
        }

        /// <summary>
        /// Layouts are not cached, so nothing else links to them, and a second call over the same
        /// input adds a second set of copies.
        /// </summary>
        public async Task MigrateLayout(IQueryable<DocunetLayout> layoutsToMigrate) {
            List<DocunetLayoutV2> newLayouts = CopyLayouts(layoutsToMigrate);
            Realm.Write(() => {
                foreach (DocunetLayoutV2 newLayout in newLayouts) {
                    SafeAdd(newLayout);
                }
            });
        }

        /// <summary>
        /// Unlike the other Migrate methods, each profile is copied and written in its own
        /// transaction, so a failure escaping one Write does not undo profiles already written.
        /// </summary>
        public async Task MigrateProfiles(IQueryable<Docunet.Model.OldRealmData.UserProfile> profilesToMigrate) {
            foreach (Docunet.Model.OldRealmData.UserProfile profile in profilesToMigrate) {
                UserProfileV2 copiedProfile = CopyProfile(profile);
                Realm.Write(() => {
                    SafeAdd(copiedProfile);
                });
            }
        }

        /// <summary>
        /// Relies on Documents and CNDocuments already holding this profile's copies, since tab
        /// histories only link to documents found there.
        /// </summary>
        public async Task MigrateTabs(IQueryable<Tab> tabsToMigrate) {
            List<TabV2> newTabs = CopyTabs(tabsToMigrate);
            Realm.Write(() => {
                foreach (TabV2 newTab in newTabs) {
                    SafeAdd(newTab);
                }
            });
        }

        /// <summary>
        /// Update histories carry codes and revision ids as plain values rather than links, so they
        /// need no cache and do not depend on other migrations having run.
        /// </summary>
        public async Task MigrateUpdateHistory(IQueryable<DocumentUpdateHistory> historiesToMigrate) {
            List<DocumentUpdateHistoryV2> newHistories = CopyUpdateHistories(historiesToMigrate);
            Realm.Write(() => {
                foreach (DocumentUpdateHistoryV2 newhistory in newHistories) {
                    SafeAdd(newhistory);
                }
            });
        }

        /// <summary>
        /// Wrappers are not cached; each call produces new copies with new GUID Ids.
        /// </summary>
        public async Task MigrateTempFileWrappers(IQueryable<TemporaryFileWrapper> fileWrappersToMigrate) {
            List<TemporaryFileWrapperV2> newTmpWrappers = CopyWrappers(fileWrappersToMigrate);
            Realm.Write(() => {
                foreach (TemporaryFileWrapperV2 newWrapper in newTmpWrappers) {
                    SafeAdd(newWrapper);
                }
            });
        }

        /// <summary>
        /// Removes the old records in one transaction; SafeRemove logs and skips any single
        /// failure, so the loop goes on.
        /// </summary>
        public async Task DeleteOldHGroupDocumentResponse(IQueryable<HGroupDocumentResponse> removeHGroupDocumentResponse) {
            Realm.Write(() => {
                foreach (HGroupDocumentResponse response in removeHGroupDocumentResponse) {
                    SafeRemove(response);
                }
            });
        }

        public async Task DeleteOldHDocumentResponse(IQueryable<HDocumentResponse> removeHDocumentResponse) {
            Realm.Write(() => {
                foreach (HDocumentResponse response in removeHDocumentResponse) {
                    SafeRemove(response);
                }
            });
        }

        /// <summary>
        /// Pages of each document are removed before the document itself, because once the document
        /// is removed its Pages list can no longer be read.
        /// </summary>
        public async Task DeleteOldHDocuments(IQueryable<HDocument> removeHDocuments) {
            Realm.Write(() => {
                foreach (HDocument oldDocument in removeHDocuments) {
                    foreach (Page page in oldDocument.Pages) {
                        SafeRemove(page);
                    }
                    SafeRemove(oldDocument);
                }
            });
        }

        public async Task DeleteOldCrewNetResponses(IQueryable<CrewNetDocumentResponse> removeCrewNetDocsResponses) {
            Realm.Write(() => {
                foreach (CrewNetDocumentResponse response in removeCrewNetDocsResponses) {
                    SafeRemove(response);
                }
            });
        }

        /// <summary>
        /// Same order as DeleteOldHDocuments: pages first, then the CrewNet document that holds
        /// them.
        /// </summary>
        public async Task DeleteOldCrewNetDocs(IQueryable<CrewNetDocument> removeCrewNetDocs) {
            Realm.Write(() => {
                foreach (CrewNetDocument oldDocument in removeCrewNetDocs) {
                    foreach (Page page in oldDocument.Pages) {
                        SafeRemove(page);
                    }
                    SafeRemove(oldDocument);
                }
            });
        }

        /// <summary>
        /// Each tab's histories in its History list go first. Histories that refer to a tab without
        /// being in its list are not reached here and are left for DeleteOldTabHistories.
        /// </summary>
        public async Task DeleteOldTabs(IQueryable<Tab> removeTabs) {
            Realm.Write(() => {
                foreach (Tab tab in removeTabs) {
                    foreach (TabHistory history in tab.History) {
                        SafeRemove(history);
                    }
                    SafeRemove(tab);
                }
            });
        }

        public async Task DeleteOldTabHistories(IQueryable<TabHistory> removeDisconnectedTabHistories) {
            // Only this delete is guarded: an exception escaping the Write is logged and
            // swallowed, and since the transaction is then not committed, none of these histories
            // are removed.
            try {
                Realm.Write(() => {
                    foreach (TabHistory tabHistory in removeDisconnectedTabHistories) {
                        SafeRemove(tabHistory);
                    }
                });
            } catch (Exception ex) {
                //Not a huge deal if this cleanup exercise fails
                loggingService.LogException(ex, "Failed to delete TabHistory records left over after Tab clean up");
            }
        }

        public async Task DeleteOldUpdateHistories(IQueryable<DocumentUpdateHistory> removeUpdateHistories) {
            Realm.Write(() => {
                foreach (DocumentUpdateHistory history in removeUpdateHistories) {
                    SafeRemove(history);
                }
            });
        }

        public async Task DeleteOldLayout(IQueryable<DocunetLayout> removeLayouts) {
            Realm.Write(() => {
                foreach (DocunetLayout layout in removeLayouts) {
                    SafeRemove(layout);
                }
            });
        }

        public async Task DeleteFileWrappers(IQueryable<TemporaryFileWrapper> removeFileWrappers) {
            Realm.Write(() => {
                foreach (TemporaryFileWrapper wrapper in removeFileWrappers) {
                    SafeRemove(wrapper);
                }
            });
        }

        /// <summary>
        /// Old profiles are removed in a single transaction, while MigrateProfiles writes one per
        /// profile.
        /// </summary>
        public async Task DeleteProfiles(IQueryable<Docunet.Model.OldRealmData.UserProfile> profiles) {
            Realm.Write(() => {
                foreach (Docunet.Model.OldRealmData.UserProfile profile in profiles) {
                    SafeRemove(profile);
                }
            });
        }

        /// <summary>
        /// Must be called between profiles. Otherwise a cached key from the previous profile
        /// returns that profile's V2 object instead of a new copy, and a repeated Code-RevisionId
        /// or CrewNet document id makes the later Dictionary.Add throw.
        /// </summary>
        public void ClearForNewProfile() {
            //These dictionaries are re-used, so clear between iterations
            Documents.Clear();
            Responses.Clear();
            CNDocuments.Clear();
            CNResponses.Clear();
            GroupResponses.Clear();
        }

        /// <summary>
        /// Copies each old CrewNet document after first copying its Contents through
        /// CopyCNResponse, so Contents is shared with any response copy of the same id. A document
        /// with null Contents is logged with its Code as a warning and skipped.
        /// </summary>
        private List<CrewNetDocumentV2> CopyCNDocuments(IQueryable<CrewNetDocument> crewNetDocuments) {
            List<CrewNetDocumentV2> convertedDocuments = new List<CrewNetDocumentV2>();
            foreach (CrewNetDocument toConvert in crewNetDocuments) {
                CrewNetDocumentResponseV2 copiedContents = CopyCNResponse(toConvert.Contents);
                if (copiedContents == null) {
                    loggingService.LogWithExtra("Document Contents cannot be null", new Dictionary<string, string> { { "code", toConvert.Code } }, Category.Warn, Priority.Medium);
                    continue;
                }
                // The new Id is a fresh GUID, while the old id is kept in lowercase id, which is
                // the key CNDocuments and tab histories use.
                CrewNetDocumentV2 copiedDocument = new CrewNetDocumentV2 {
                    Id = Guid.NewGuid().ToString(),
                    id = toConvert.id,
                    dateRead = toConvert.dateRead,
                    noticeSynced = toConvert.noticeSynced,
                    Owner = toConvert.Owner,
                    RevisionId = toConvert.RevisionId,
                    NextAction = toConvert.NextAction,
                    Contents = copiedContents,
                    Created = toConvert.Created,
                    LastDownloaded = toConvert.LastDownloaded,
                    LastInstalled = toConvert.LastInstalled,
                    Checksum = toConvert.Checksum,
                    Changed = toConvert.Changed,
                    Favourite = toConvert.Favourite,
                    Locale = toConvert.Locale,
                    HasUpdate = toConvert.HasUpdate,
                    UnreadCount = toConvert.UnreadCount,
                    IsExpanded = toConvert.IsExpanded,
                    IsCrewnet = toConvert.isCrewnet
                };
                // Dictionary.Add throws on a repeated id and this loop has no try, so a duplicate
                // ends the call before MigrateCrewNetDocuments reaches its Write.
                CNDocuments.Add(copiedDocument.id.ToString(), copiedDocument);
                convertedDocuments.Add(copiedDocument);
            }
            return convertedDocuments;
        }

        /// <summary>
        /// Only null results are dropped; responses seen before are returned as the same cached
        /// instances.
        /// </summary>
        private List<CrewNetDocumentResponseV2> CopyCNResponses(IQueryable<CrewNetDocumentResponse> crewNetResponses) {
            List<CrewNetDocumentResponseV2> convertedResponses = new List<CrewNetDocumentResponseV2>();
            foreach (CrewNetDocumentResponse toConvert in crewNetResponses) {
                CrewNetDocumentResponseV2 copiedResponse = CopyCNResponse(toConvert);
                if (copiedResponse != null) {
                    convertedResponses.Add(copiedResponse);
                }
            }
            return convertedResponses;
        }

        /// <summary>
        /// Returns null for null input, the cached copy when the id was seen before, and otherwise
        /// a new copy that is cached before it is returned.
        /// </summary>
        private CrewNetDocumentResponseV2 CopyCNResponse(CrewNetDocumentResponse crewNetResponse) {
            if (crewNetResponse == null) {
                return null;
            }
            if (CNResponses.ContainsKey(crewNetResponse.id.ToString())) {
                return CNResponses[crewNetResponse.id.ToString()];
            }

            // Every field is copied by value except Id, which is a fresh GUID; the old id stays in
            // lowercase id.
            CrewNetDocumentResponseV2 copiedResponse = new CrewNetDocumentResponseV2 {
                Id = Guid.NewGuid().ToString(),
                id = crewNetResponse.id,
                readByDate = crewNetResponse.readByDate,
                noticeType = crewNetResponse.noticeType,
                expireDate = crewNetResponse.expireDate,
                title = crewNetResponse.title,
                commenceDate = crewNetResponse.commenceDate,
                dateRead = crewNetResponse.dateRead,
                noticeNumber = crewNetResponse.noticeNumber,
                downloaded = crewNetResponse.downloaded,
                noticeSynced = crewNetResponse.noticeSynced,
                status = crewNetResponse.status,
                Owner = crewNetResponse.Owner,
                CurrentEffectiveTitle = crewNetResponse.CurrentEffectiveTitle,
                EffectiveDateString = crewNetResponse.EffectiveDateString,
                FilterType = crewNetResponse.FilterType,
                FutureEffectiveDisplay = crewNetResponse.FutureEffectiveDisplay,
                FutureEffectiveTitle = crewNetResponse.FutureEffectiveTitle,
                Group = crewNetResponse.Group,
                IndexVersion = crewNetResponse.IndexVersion,
                LastUpdate = crewNetResponse.LastUpdate,
                Mandatory = crewNetResponse.Mandatory,
                Designator = crewNetResponse.Designator,
                RevisionText = crewNetResponse.RevisionText,
                SizeInBytes = crewNetResponse.SizeInBytes,
                SortKey = crewNetResponse.SortKey,
                UpdateReason = crewNetResponse.UpdateReason,
                Locale = crewNetResponse.Locale,
                Delta = crewNetResponse.Delta,
                Visible = crewNetResponse.Visible,
                NoDocumentsPresent = crewNetResponse.NoDocumentsPresent,
                Action = crewNetResponse.Action,
                ManualType = crewNetResponse.ManualType,
                MobilePrintingAllowed = crewNetResponse.MobilePrintingAllowed,
                MobilePrintingWatermark = crewNetResponse.MobilePrintingWatermark,
                BytesReceived = crewNetResponse.BytesReceived,
                TotalBytes = crewNetResponse.TotalBytes,
                DownloadStarted = crewNetResponse.DownloadStarted,
                DownloadComplete = crewNetResponse.DownloadComplete,
                DownloadPercent = crewNetResponse.DownloadPercent,
                DownloadProgressText = crewNetResponse.DownloadProgressText,
                MandatoryRead = crewNetResponse.MandatoryRead,
                IsDelete = crewNetResponse.IsDelete
            };
            CNResponses.Add(copiedResponse.id.ToString(), copiedResponse);
            return copiedResponse;
        }

        /// <summary>
        /// Equal JSON means one shared V2 object, even across different old records. A new copy
        /// first copies its Parent chain; any exception there or while caching is logged with the
        /// JSON and the method returns null, which callers treat as a skipped record.
        /// </summary>
        private HDocumentResponseV2 CopyResponse(HDocumentResponse response) {
            if (response == null) {
                return null;
            }
            if (Responses.ContainsKey(response.JSON)) {
                return Responses[response.JSON];
            }
            try {
                HDocumentResponseV2 copiedResponse = new HDocumentResponseV2 {
                    Id = Guid.NewGuid().ToString(),
                    JSON = response.JSON,
                    Owner = response.Owner,
                    Parent = CopyGroupResponse(response.Parent)
                };
                // Cached only after Parent is resolved, so the whole parent chain is already in
                // GroupResponses when this entry appears.
                Responses.Add(copiedResponse.JSON, copiedResponse);
                return copiedResponse;
            } catch (Exception ex) {
                loggingService.LogException(ex, $"Failed to CopyResponse {response.JSON}");
            }
            return null;
        }

        private List<HDocumentResponseV2> CopyResponses(IQueryable<HDocumentResponse> responses) {
            List<HDocumentResponseV2> convertedResponses = new List<HDocumentResponseV2>();
            foreach (HDocumentResponse toConvert in responses) {
                HDocumentResponseV2 copiedResponse = CopyResponse(toConvert);
                if (copiedResponse != null) {
                    convertedResponses.Add(copiedResponse);
                }
            }
            return convertedResponses;
        }

        /// <summary>
        /// Recursion copies the whole Parent chain and stops at a null Parent or at the first level
        /// already cached. For a chain C to B to A, A is cached first, then B, then C, and a later
        /// response whose parent is B reuses B and A.
        /// </summary>
        private HGroupDocumentResponseV2 CopyGroupResponse(HGroupDocumentResponse groupResponse) {
            if (groupResponse == null) {
                return null;
            }
            if (GroupResponses.ContainsKey(groupResponse.JSON)) {
                return GroupResponses[groupResponse.JSON];
            }
            try {
                // The old Id moves to lowercase id while Id gets a fresh GUID.
                HGroupDocumentResponseV2 copiedResponse = new HGroupDocumentResponseV2 {
                    Id = Guid.NewGuid().ToString(),
                    Owner = groupResponse.Owner,
                    Parent = CopyGroupResponse(groupResponse.Parent),
                    id = groupResponse.Id,
                    JSON = groupResponse.JSON,
                };
                GroupResponses.Add(copiedResponse.JSON, copiedResponse);
                return copiedResponse;
            } catch (Exception ex) {
                loggingService.LogException(ex, "Failed to CopyGroupResponse");
            }
            return null;
        }

        /// <summary>
        /// Each document's Contents is resolved through CopyResponse before the document is built.
        /// A null result, from missing Contents or a failed copy, logs a warning with the Code and
        /// skips the document; any other exception is logged with Code and RevisionId, and only
        /// that document is skipped.
        /// </summary>
        private List<HDocumentV2> CopyDocument(IQueryable<HDocument> documents) {
            List<HDocumentV2> convertedDocuments = new List<HDocumentV2>();
            foreach (HDocument toConvert in documents) {
                try {
                    HDocumentResponseV2 copiedContents = CopyResponse(toConvert.Contents);
                    if (copiedContents == null) {
                        loggingService.LogWithExtra("Document Contents cannot be null", new Dictionary<string, string> { { "code", toConvert.Code } }, Category.Warn, Priority.Medium);
                        continue;
                    }
                    HDocumentV2 copiedDocument = new HDocumentV2 {
                        Id = Guid.NewGuid().ToString(),
                        Owner = toConvert.Owner,
                        Type = toConvert.Type,
                        Code = toConvert.Code,
                        RevisionId = toConvert.RevisionId,
                        NextAction = toConvert.NextAction,
                        Contents = copiedContents,
                        Created = toConvert.Created,
                        LastDownloaded = toConvert.LastDownloaded,
                        LastInstalled = toConvert.LastInstalled,
                        Checksum = toConvert.Checksum,
                        Changed = toConvert.Changed,
                        Favourite = toConvert.Favourite,
                        HasUpdate = toConvert.HasUpdate,
                        DocumentIsRead = toConvert.DocumentIsRead,
                    };
                    // The Code-RevisionId key must be unique within a profile. A repeat throws
                    // here and is caught below, leaving the second document out of both the cache
                    // and the returned list.
                    Documents.Add(copiedDocument.Code + "-" + copiedDocument.RevisionId, copiedDocument);
                    convertedDocuments.Add(copiedDocument);
                } catch (Exception ex) {
                    loggingService.LogException(ex, $"Failed to CopyDocument {toConvert.Code} {toConvert.RevisionId}");
                }
            }
            return convertedDocuments;
        }

        private List<HGroupDocumentResponseV2> CopyGroupResponses(IQueryable<HGroupDocumentResponse> groupResponses) {
            List<HGroupDocumentResponseV2> convertedGroupResponses = new List<HGroupDocumentResponseV2>();
            foreach (HGroupDocumentResponse toConvert in groupResponses) {
                HGroupDocumentResponseV2 copiedGroupResponse = CopyGroupResponse(toConvert);
                if (copiedGroupResponse != null) {
                    convertedGroupResponses.Add(copiedGroupResponse);
                }
            }
            return convertedGroupResponses;
        }

        /// <summary>
        /// Only Owner and ConfigJson are carried over, each copy under a new GUID Id.
        /// </summary>
        private List<DocunetLayoutV2> CopyLayouts(IQueryable<DocunetLayout> layouts) {
            List<DocunetLayoutV2> convertedLayouts = new List<DocunetLayoutV2>();
            foreach (DocunetLayout toConvert in layouts) {
                DocunetLayoutV2 copiedLayout = new DocunetLayoutV2 {
                    Id = Guid.NewGuid().ToString(),
                    Owner = toConvert.Owner,
                    ConfigJson = toConvert.ConfigJson,
                };
                convertedLayouts.Add(copiedLayout);
            }
            return convertedLayouts;
        }

        /// <summary>
        /// Expects a non-null profile; fields are copied one for one and only Id is new.
        /// </summary>
        private UserProfileV2 CopyProfile(Docunet.Model.OldRealmData.UserProfile profile) {

            UserProfileV2 copiedProfile = new UserProfileV2 {
                Id = Guid.NewGuid().ToString(),
                DeviceID = profile.DeviceID,
                DeviceKey = profile.DeviceKey,
                DeviceAccess = profile.DeviceAccess,
                Reference = profile.Reference,
                Timestamp = profile.Timestamp,
                UsernetUri = profile.UsernetUri,
                LastLogin = profile.LastLogin,
                LastLogout = profile.LastLogout,
                LastUpdateCheck = profile.LastUpdateCheck,
                DeviceStatus = profile.DeviceStatus,
                Designator = profile.Designator,
                Name = profile.Name,
                RegistrationBasis = profile.RegistrationBasis,
                FullName = profile.FullName,
                EndPoint = profile.EndPoint,
                MobileEndPoint = profile.MobileEndPoint,
                Active = profile.Active,
                ProductName = profile.ProductName,
                SupportEmail = profile.SupportEmail,
                FilterTypePairsJSON = profile.FilterTypePairsJSON,
                CrewNetMobileEndPoint = profile.CrewNetMobileEndPoint,
                CrewNetEndPoint = profile.CrewNetEndPoint,
                CrewNetProductName = profile.CrewNetProductName,
                CrewNetDeviceStatus = profile.CrewNetDeviceStatus,
                IsPubHub = profile.IsPubHub,
                MessageOfTheDay = profile.MessageOfTheDay,
                DocumentTokensJson = profile.DocumentTokensJson,
                GenericApiQueueJson = profile.GenericApiQueueJson,
            };
            return copiedProfile;
        }

        /// <summary>
        /// Builds each tab with its copied histories in the same order, then points
        /// CurrentPositionId at the copy that matches the old CurrentPosition.
        /// </summary>
        private List<TabV2> CopyTabs(IQueryable<Tab> tabs) {
            List<TabV2> convertedTabs = new List<TabV2>();
            foreach (Tab toConvert in tabs) {
                TabV2 copiedTab = new TabV2 {
                    Id = Guid.NewGuid().ToString(),
                    SelectedFilter = toConvert.SelectedFilter,
                    Title = toConvert.Title,
                    Owner = toConvert.Owner,
                    LastActive = toConvert.LastActive,
                    Order = toConvert.Order,
                    SelectedLayer = toConvert.SelectedLayer
                };
                // Histories become part of the unmanaged tab and are stored with it when
                // MigrateTabs adds the tab.
                List<TabHistoryV2> copiedHistories = CopyTabHistories(toConvert.History);
                foreach (TabHistoryV2 history in copiedHistories) {
                    copiedTab.History.Add(history);
                }
                TabHistory currentPosition = toConvert.CurrentPosition;
                // The old position's index in the old list is reused on the copied list. With
                // three histories and the second one current, the index is 1 and CurrentPositionId
                // becomes copiedHistories[1].Id.
                int currentPositionIdx = toConvert.History.IndexOf(currentPosition);
                if (currentPositionIdx == -1) {
                    //In this case, the current position ended up being a TabHistory that was disconnected from the tab although it referred to it.
                    //Moving forward all Actions are disconnected from the tab from the outset to handle this better
                    TabHistoryV2 copiedHistory = CopyTabHistory(currentPosition);
                    // If CopyTabHistory returns null, nothing is inserted and CurrentPositionId is
                    // not set here; otherwise the inserted copy becomes History[0].
                    if (copiedHistory != null) {
                        copiedTab.History.Insert(0, copiedHistory);
                        copiedTab.CurrentPositionId = copiedHistory.Id;
                    }
                } else if (currentPositionIdx >= 0 && currentPositionIdx < copiedHistories.Count) {
                    copiedTab.CurrentPositionId = copiedHistories[currentPositionIdx].Id;
                } else if (copiedHistories.Count > 0) {
                    // An index past the end of the copied list falls back to the first history.
                    copiedTab.CurrentPositionId = copiedHistories.First().Id;
                } else {
                    // A tab with no histories gets an empty CurrentPositionId.
                    copiedTab.CurrentPositionId = String.Empty;
                }
                convertedTabs.Add(copiedTab);
            }
            return convertedTabs;
        }

        /// <summary>
        /// Only null entries are dropped, so for lists without nulls the indexes line up with the
        /// old History.
        /// </summary>
        private List<TabHistoryV2> CopyTabHistories(IList<TabHistory> histories) {
            List<TabHistoryV2> convertedHistories = new List<TabHistoryV2>();
            foreach (TabHistory toConvert in histories) {
                TabHistoryV2 copiedHistory = CopyTabHistory(toConvert);
                if (copiedHistory != null) {
                    convertedHistories.Add(copiedHistory);
                }
            }
            return convertedHistories;
        }

        /// <summary>
        /// Links are rebuilt only through the caches. An old document with no cached copy, such as
        /// one skipped for null Contents or not migrated before this call, leaves both the
        /// reference and its Id field null. Each call makes a new TabHistoryV2 with a fresh GUID.
        /// </summary>
        private TabHistoryV2 CopyTabHistory(TabHistory history) {
            if (history == null) {
                return null;
            }
            HDocumentV2 copiedDocument = null;
            if (history.HDocument != null && Documents.ContainsKey(history.HDocument.Code + "-" + history.HDocument.RevisionId)) {
                copiedDocument = Documents[history.HDocument.Code + "-" + history.HDocument.RevisionId];
            }

            CrewNetDocumentV2 copiedCrewNetDocument = null;
            if (history.CrewNetDocument != null) {
                if (CNDocuments.ContainsKey(history.CrewNetDocument.id.ToString())) {
                    copiedCrewNetDocument = CNDocuments[history.CrewNetDocument.id.ToString()];
                }
            }
            // A null Anchor is stored as an empty string, and the document Id fields take the
            // copy's Id only when a copy was found.
            TabHistoryV2 copiedHistory = new TabHistoryV2 {
                Id = Guid.NewGuid().ToString(),
                CrewNetDocument = copiedCrewNetDocument,
                CrewNetDocumentId = copiedCrewNetDocument?.Id,
                HDocument = copiedDocument,
                HDocumentId = copiedDocument?.Id,
                Owner = history.Owner,
                Filename = history.Filename,
                Anchor = history.Anchor ?? String.Empty,
                PageCount = history.PageCount,
                PageIndex = history.PageIndex,
                State = history.State
            };
            return copiedHistory;
        }

        private List<DocumentUpdateHistoryV2> CopyUpdateHistories(IQueryable<DocumentUpdateHistory> histories) {
            List<DocumentUpdateHistoryV2> convertedHistories = new List<DocumentUpdateHistoryV2>();
            foreach (DocumentUpdateHistory toConvert in histories) {
                DocumentUpdateHistoryV2 copiedHistory = CopyUpdateHistory(toConvert);
                if (copiedHistory != null) {
                    convertedHistories.Add(copiedHistory);
                }
            }
            return convertedHistories;
        }

        /// <summary>
        /// No cache is used, so two old histories always yield two separate copies.
        /// </summary>
        private DocumentUpdateHistoryV2 CopyUpdateHistory(DocumentUpdateHistory history) {
            if (history == null) {
                return null;
            }

            DocumentUpdateHistoryV2 copiedHistory = new DocumentUpdateHistoryV2 {
                Id = Guid.NewGuid().ToString(),
                Code = history.Code,
                UpdateReason = history.UpdateReason,
                Owner = history.Owner,
                RevisionId = history.RevisionId,
                Action = history.Action,
                LastInstalled = history.LastInstalled,
                TableTitle = history.TableTitle,
                TableDetail = history.TableDetail,
            };
            return copiedHistory;
        }

        private List<TemporaryFileWrapperV2> CopyWrappers(IQueryable<TemporaryFileWrapper> tmpWrappers) {
            List<TemporaryFileWrapperV2> convertedWrappers = new List<TemporaryFileWrapperV2>();
            foreach (TemporaryFileWrapper toConvert in tmpWrappers) {
                TemporaryFileWrapperV2 copiedWrapper = new TemporaryFileWrapperV2 {
                    Id = Guid.NewGuid().ToString(),
                    IsFolder = toConvert.IsFolder,
                    Name = toConvert.Name,
                    Expiration = toConvert.Expiration
                };
                convertedWrappers.Add(copiedWrapper);
            }
            return convertedWrappers;
        }

        /// <summary>
        /// Adds an unmanaged copy with update: false, so an existing object is not overwritten. Any
        /// exception is logged with the object's text and swallowed, so the surrounding Write keeps
        /// going and commits the rest. It must run inside Realm.Write, because Realm only allows
        /// Add in a write transaction.
        /// </summary>
        private void SafeAdd(RealmObject realmObject) {
            if (realmObject == null) {
                return;
            }
            try {
                Realm.Add(realmObject, update: false);
            } catch (Exception ex) {
                loggingService.LogException(ex, $"Safe Add: {realmObject}");
            }
        }

        /// <summary>
        /// Null is ignored, and any exception from Remove is logged and swallowed, so one failed
        /// record does not roll back the other removals in the same Write. Like SafeAdd, it needs
        /// an open write transaction.
        /// </summary>
        private void SafeRemove(RealmObject realmObject) {
            if (realmObject == null) {
                return;
            }
            try {
                Realm.Remove(realmObject);
            } catch (Exception ex) {
                loggingService.LogException(ex, $"Safe Remove: {realmObject}");
            }
        }
    }
}
