/*
 * Removes stored document records whose files are gone from disk, then compacts manuals that have
 * delta files. CleanDocuments runs four steps in order: remove missing documents and CrewNet
 * notices owned by this device, reset the document service, compact, then raise CleanupCompleted.
 * Progress is reported by assigning StatusMessage, whose setter raises CleanupStatusChanged. An
 * exception in any step ends the sequence, is logged and raises CleanupFailed.
 */
using Docunet.Model.AppData.Documents;
using Docunet.Model.Documents;
using PCLStorage;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dordetro.Core.Model.AppData;
using Dordetro.Core.Services.Interfaces;

namespace Docunet.Services
{
    public class DocumentCleaner : IDocumentCleaner
    {
        private readonly IStorageService storageService;
        private readonly IUserService userService;
        private readonly IDocunetUpdateService docunetUpdateService;
        private readonly IDocumentService documentService;
        private readonly IDocunetManualService docunetManualService;
        private readonly ILoggingService loggingService;

        /// <summary>
        /// Backing field for StatusMessage. Assign through the property so listeners are notified.
        /// </summary>
        private string statusMessage;

        public DocumentCleaner(IDocunetManualService docunetManualService, ILoggingService loggingService, IStorageService storageService, IUserService userService,
            IDocunetUpdateService docunetUpdateService, IAppService appService, IDocumentService documentService)
        {
            this.loggingService = loggingService;
            this.docunetManualService = docunetManualService;
            this.storageService = storageService;
            this.userService = userService;
            this.docunetUpdateService = docunetUpdateService;
            this.documentService = documentService;
        }

        public event EventHandler CleanupCompleted;

        public event EventHandler CleanupFailed;

        public event EventHandler CleanupStatusChanged;

        public string StatusMessage
        {
            get => this.statusMessage;
            set
            {
                this.statusMessage = value;
                // Raised on every assignment, even when the text does not change.
                this.CleanupStatusChanged?.Invoke(this, new EventArgs());
            }
        }

        public async Task CleanDocuments()
        {
            try
            {
                // Branding documents are included in the missing-file check here.
                await CleanUpDocuments(true);
                this.documentService.ResetDocuments();
                await CompactManuals();
                this.CleanupCompleted.Invoke(this, new EventArgs());
            }
            catch (Exception e)
            {
                this.loggingService.LogException(e, "Unable to clean and compact documents");
                // A failure skips the remaining steps. Work already done, such as deleted records,
                // is not undone.
                this.CleanupFailed?.Invoke(this, new EventArgs());
            }
        }

        private async Task CleanUpDocuments(bool includeBranding)
        {
            this.StatusMessage = "Loading..";
            var start = DateTime.Now;

            // Every presence check below is made relative to the common storage directory.
            var rootFolder = await this.storageService.GetContextualFolderAsync(this.storageService.CommonStorageDirectory);
            var profile = this.userService.CurrentUser;

            var invalidDocuments = new List<HDocument>();

            IList<HDocument> documents = new List<HDocument>();
            if (includeBranding)
            {
                // Only documents owned by the current user's DeviceID are checked. includeBranding
                // decides whether BRANDING documents are among them.
                documents = this.documentService.GetAllHDocuments().Where(d => d.Owner.Equals(profile.DeviceID)).ToList();
            }
            else
            {
                documents = this.documentService.GetAllHDocuments().Where(d => d.Owner.Equals(profile.DeviceID) && !d.Code.Equals("BRANDING")).ToList();
            }

            var nDocuments = documents.Count();
            var counter = 1;

            foreach (var document in documents)
            {
                // With 3 documents, the messages run from Checking 1 of 3 to Checking 3 of 3.
                this.StatusMessage = "Checking " + counter++ + " of " + nDocuments;

                // A document stays valid only if three things exist in turn: its Code folder, the
                // RevisionId folder inside it, and manual.sqlite inside that. The first missing
                // level marks it invalid; e.g. code A, revision 5 needs A/5/manual.sqlite under
                // the root.
                var documentCheck = await rootFolder.CheckExistsAsync(document.Code);

                if (documentCheck == ExistenceCheckResult.NotFound)
                {
                    invalidDocuments.Add(document);
                    continue;
                }
                else
                {
                    // OpenIfExists opens the folder just confirmed to exist rather than making a
                    // new one.
                    var documentFolder = await rootFolder.CreateFolderAsync(document.Code, CreationCollisionOption.OpenIfExists);
                    var revisionCheck = await documentFolder.CheckExistsAsync(document.RevisionId);

                    if (revisionCheck == ExistenceCheckResult.NotFound)
                    {
                        invalidDocuments.Add(document);
                        continue;
                    }
                    else
                    {
                        var revisionFolder = await documentFolder.CreateFolderAsync(document.RevisionId, CreationCollisionOption.OpenIfExists);

                        var manual = await revisionFolder.CheckExistsAsync("manual.sqlite");

                        if (manual == ExistenceCheckResult.NotFound)
                        {
                            invalidDocuments.Add(document);
                            continue;
                        }
                    }
                }
            }

            // Invalid documents are handled only after every check has run. Each one has its open
            // tabs closed before its record is deleted.
            foreach (var invalidDocument in invalidDocuments)
            {
                await this.docunetUpdateService.CloseOpenDocumentTabs(invalidDocument.Response, this.userService.CurrentUser.DeviceID, false, false);
                this.docunetUpdateService.DeleteMissingDocument(invalidDocument);
            }

            //clean up of Crewnet Documents
            var invalidCrewNet = new List<CrewNetDocument>();

            // CrewNet notices follow the same pattern, with fixed crewnet/notices folders and a
            // file named from the code, e.g. code 17 needs crewnet/notices/noticeID_17.pdf.
            var crewNet = this.documentService.GetAllCrewNetDocuments().Where(d => d.Owner.Equals(profile.DeviceID)).ToList();

            nDocuments = crewNet.Count();
            counter = 1;

            foreach (var document in crewNet)
            {
                this.StatusMessage = "Checking " + counter++ + " of " + nDocuments;

                var documentCheck = await rootFolder.CheckExistsAsync("crewnet");

                if (documentCheck == ExistenceCheckResult.NotFound)
                {
                    invalidCrewNet.Add(document);
                    continue;
                }
                else
                {
                    var documentFolder = await rootFolder.CreateFolderAsync("crewnet", CreationCollisionOption.OpenIfExists);
                    var revisionCheck = await documentFolder.CheckExistsAsync("notices");

                    if (revisionCheck == ExistenceCheckResult.NotFound)
                    {
                        invalidCrewNet.Add(document);
                        continue;
                    }
                    else
                    {
                        var revisionFolder = await documentFolder.CreateFolderAsync("notices", CreationCollisionOption.OpenIfExists);

                        var manual = await revisionFolder.CheckExistsAsync("noticeID_" + document.Code + ".pdf");

                        if (manual == ExistenceCheckResult.NotFound)
                        {
                            invalidCrewNet.Add(document);
                            continue;
                        }
                    }
                }
            }

            foreach (var invalidDocument in invalidCrewNet)
            {
                // Records without a Response are neither closed nor deleted.
                if (invalidDocument.Response != null)
                {
                    await this.docunetUpdateService.CloseOpenDocumentTabs(invalidDocument.Response, this.userService.CurrentUser.DeviceID, false, false);
                    this.docunetUpdateService.DeleteMissingCrewNetDocument(invalidDocument);
                }
            }

            // #Documents counts only the checked document list, not CrewNet notices, and the time
            // is rounded to 0.1 s.
            this.loggingService.LogWithExtra(
                "Missing Documents Check",
                new Dictionary<string, string>() { { "#Documents", documents.Count.ToString() }, { "time", Math.Round(DateTime.Now.Subtract(start).TotalSeconds, 1).ToString() } });
        }

        private async Task CompactManuals()
        {
            this.StatusMessage = "Loading..";

            // Only documents whose revision folder holds delta files are compacted.
            var documents = await GetDeltas();
            if (documents.Count == 0)
            {
                this.StatusMessage = "There are no Documents to compact.";
            }
            else
            {
                var count = 1;
                foreach (var document in documents)
                {
                    // Each document is saved through SaveDocument with its concrete type before it
                    // is compacted. A document of any other type is compacted without saving.
                    if (document is Document documentObj)
                    {
                        this.documentService.SaveDocument<Document>(documentObj);
                    }
                    else if (document is HDocument hDoc)
                    {
                        this.documentService.SaveDocument<HDocument>(hDoc);
                    }
                    else if (document is CrewNetDocument crewDoc)
                    {
                        this.documentService.SaveDocument<CrewNetDocument>(crewDoc);
                    }

                    // For the second of four documents, the status shows Compacting:, its title,
                    // then 2 of 4.
                    this.StatusMessage = $"Compacting:\n{document.TableTitle}\n{count++} of {documents.Count}";

                    var ok = await this.docunetManualService.CompactAsync(document);
                    // A failed compaction only updates the status and the loop moves on, so
                    // CleanupCompleted still follows.
                    if (!ok)
                    {
                        this.StatusMessage = $"Failed to compact\n{document.TableTitle}\nContinuing...";
                    }
                    else
                    {
                        // This message is set after each success, so once the loop ends it
                        // reflects only the last document's result.
                        this.StatusMessage = "Success\nAll Documents have been successfully compacted.";
                    }
                }
            }
        }

        private async Task<List<IDocument>> GetDeltas()
        {
            // BRANDING and CrewNet documents are never compacted.
            var documents = this.documentService.Documents.Where(d => !d.Code.Equals("BRANDING") && !(d is CrewNetDocument)).ToList();

            // check if has deltas
            foreach (var document in documents.ToList())
            {
                // The loop walks a ToList copy, so removing entries from documents inside it does
                // not break the enumeration.
                try
                {
                    var revision = await this.docunetManualService.GetRevisionFolderAsync(document);

                    var ok = await this.HasDeltas(revision);
                    if (!ok)
                    {
                        documents.Remove(document);
                    }
                }
                catch (Exception e)
                {
                    // A document whose revision folder cannot be found or read is dropped and
                    // logged, and checking continues with the rest.
                    documents.Remove(document);
                    this.loggingService.LogException(e, "Error getting revision for compacting: " + document.TableTitle);
                }
            }

            return documents;
        }

        private async Task<bool> HasDeltas(IFolder revision)
        {
            // Returns true as soon as any file name begins with delta; an empty folder gives
            // false.
            IList<IFile> files = await revision.GetFilesAsync();
            var ok = false;
            foreach (var file in files)
            {
                if (!file.Name.StartsWith("delta"))
                {
                    continue;
                }

                ok = true;
                break;
            }

            return ok;
        }
    }
}
