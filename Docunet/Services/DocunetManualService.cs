/*
 * Manages the current user's installed documents. It asks the server for an archive's download
 * address and fetches the archive to a temporary file; InstallDocumentAsync then checks it,
 * unpacks it into the common storage folder under the document's folder and revision, records it
 * through AddOrUpdateDocument and removes the folders of older revisions. It also builds the
 * viewer paths for pages, runs queries against each revision's SQLite index, loads PDF thumbnails
 * and stores CrewNet notices under crewnet/notices. Owner is read from the user service on each
 * use and scopes both paths and saved records.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Docunet.Constants;
using Docunet.External;
using Docunet.Extensions;
using Docunet.Model.AppData.Documents;
using Docunet.Model.Documents;
using Docunet.Model.Layout;
using Docunet.Services.Extras;
using Dordetro.Core.Interfaces;
using Dordetro.Core.Model.Downloader;
using Dordetro.Core.Services.Interfaces;
using Dordetro.Core.Utilities.VFF;
using Newtonsoft.Json.Linq;
using PCLStorage;
using Prism.Logging;
using Prism.Mvvm;
using Xamarin.Forms;

namespace Docunet.Services
{
    /// <summary>
    /// Downloads, checks and installs documents (.vff archives) and CrewNet notices, keeps their
    /// records, and reads the installed manuals' index tables.
    /// </summary>
    public class DocunetManualService : BindableBase, IDocunetManualService
    {
        private readonly IPersistenceService persistenceService;
        private readonly ILoggingService loggingService;
        private readonly IUserService userService;
        private readonly IStorageService storageService;
        private readonly INetworkService networkService;
        private readonly IDocumentService documentService;
        private readonly IManualService manualService;
        private readonly IDataExpansionService dataExpansionService;
        private readonly IUpdateHistoryService updateHistoryService;
        private readonly ITagService tagService;
        private DocunetWebViewService webViewService;

        public DocunetManualService(IPersistenceService persistenceService, ILoggingService loggingService, IUserService userService,
            IStorageService storageService, INetworkService networkService, IDocumentService documentService, IManualService manualService,
            IDataExpansionService dataExpansionService, IUpdateHistoryService updateHistoryService, ITagService tagService)
        {
            this.persistenceService = persistenceService;
            this.loggingService = loggingService;
            this.userService = userService;
            this.storageService = storageService;
            this.networkService = networkService;
            this.documentService = documentService;
            this.manualService = manualService;
            this.dataExpansionService = dataExpansionService;
            this.updateHistoryService = updateHistoryService;
            this.tagService = tagService;
        }

        public DocunetWebViewService DocunetWebViewService { set => webViewService = value; }

        /// <summary>
        /// Sorted newest install first and copied into a new list on every read;
        /// NotifyUpdateHistory raises the change so bound views read it again.
        /// </summary>
        public IList<DocumentUpdateHistory> UpdateHistory => documentService.GetUpdateHistory().OrderByDescending(h => h.LastInstalled).ToList();

        /// <summary>
        /// Read afresh on each use, so paths and records follow whichever user is current at that
        /// moment; AddOrUpdateCrewNetDocument copies it into a local so that one call uses one
        /// owner throughout.
        /// </summary>
        private string Owner => userService.CurrentUserId;

        /// <summary>
        /// Every document, notice and thumbnail path below starts from this folder.
        /// </summary>
        private Task<IFolder> CommonFolderAsync(CancellationToken token = default) => storageService.GetContextualFolderAsync(storageService.CommonStorageDirectory, token);

        #region Files
        /// <summary>
        /// The page's path below the web view's base (the common storage folder):
        /// device/code/revision/file, device/common/file for branding, device/crewnet/file for notices.
        /// </summary>
        public string ResolveFilename(IDocument document, string fileName, bool pdf = false)
        {
            if (document.IsCrewNet())
            {
                return ResolveCrewNetPdfViewerJSFileName(fileName);
            }
            if (document.IsBranding())
            {
                // Branding paths leave out the revision, so every branding revision resolves to
                // the same place.
                return PortablePath.Combine(Owner, document.Response.GetDocumentFolderName(), fileName);
            }
            // For example, code "A320", revision "7" and file "p1.html" give Owner/A320/7/p1.html.
            return PortablePath.Combine(Owner, document.Code, document.RevisionId, fileName);
        }

        public string ResolveCrewNetPdfViewerJSFileName(string fileName)
        {
            return PortablePath.Combine(Owner, DocunetConstants.CrewnetFolder, fileName);
        }

        public async Task<IFolder> GetRevisionFolderAsync(IDocument document)
        {
            var common = await CommonFolderAsync();
            // Nothing is created here: a missing document folder or a missing revision folder
            // gives null, so callers must expect null.
            if (await common.CheckExistsAsync(document.Response.GetDocumentFolderName()) != ExistenceCheckResult.FolderExists)
            {
                return null;
            }
            var root = await common.GetFolderAsync(document.Response.GetDocumentFolderName());
            return await root.CheckExistsAsync(document.RevisionId) == ExistenceCheckResult.FolderExists ? await root.GetFolderAsync(document.RevisionId) : null;
        }

        public async Task<IFile> GetPageFromDocumentAsync(IDocumentResponse document, string filename, CancellationToken token = default(CancellationToken))
        {
            // The installed record is matched by code and revision, whoever owns it; the expansion
            // service runs on the file name before the folder is checked, and a missing folder or
            // file gives null rather than an error.
            var installed = GetDocument(document.Code, null, document.RevisionId);
            await dataExpansionService.ExpandReferenceDataAsync(installed, filename, token);
            var folder = await GetRevisionFolderAsync(installed);
            return folder != null && await folder.CheckExistsAsync(filename) == ExistenceCheckResult.FileExists ? await folder.GetFileAsync(filename, token) : null;
        }

        public async Task<IFile> WriteHighlightPageForDocumentAsync(IDocumentResponse document, string filename, string html, CancellationToken token = default(CancellationToken))
        {
            var folder = await GetRevisionFolderAsync(GetDocument(document.Code, null, document.RevisionId));
            // Saved beside the page with ".html" replaced by "_search.html", replacing any earlier
            // copy; for example, p12.html becomes p12_search.html. The revision must be installed,
            // because the folder comes from GetRevisionFolderAsync.
            var file = await folder.CreateFileAsync(filename.Replace(".html", "_search.html"), CreationCollisionOption.ReplaceExisting, token);
            await file.WriteAllTextAsync(html);
            return file;
        }

        /// <summary>
        /// Delta files are never served here, so there is nothing to merge.
        /// </summary>
        public Task<bool> CompactAsync(IDocument document)
        {
            loggingService.LogWithExtra("Compact", new Dictionary<string, string> { { "code", document.Code } }, Category.Debug, Priority.Low);
            return Task.FromResult(true);
        }
        #endregion

        #region Download and install
        /// <summary>
        /// Asks the server for the file's address, then fetches it (with progress, and the network
        /// service's retries) into a temporary file.
        /// </summary>
        public async Task<IFile> DownloadDocumentAsync(IDocumentResponse response, CancellationToken token = default(CancellationToken))
        {
            var user = userService.CurrentUser;
            // The mobile end point is used when it is set; otherwise the general one.
            var endPoint = string.IsNullOrEmpty(user.MobileEndPoint) ? user.EndPoint : user.MobileEndPoint;
            var s3Key = (response as HDocumentResponse)?.S3Key;
            // A response with an S3 key uses the PubHub path, with the key as a third argument.
            // Each part is URI-escaped so it stays one path segment; for example, the code "A B"
            // becomes "A%20B".
            var path = string.IsNullOrEmpty(s3Key)
                ? string.Format(DocunetConstants.ManualDownloadPath, Uri.EscapeDataString(response.Code), Uri.EscapeDataString(response.RevisionId))
                : string.Format(DocunetConstants.PubHubDownloadPath, Uri.EscapeDataString(response.Code), Uri.EscapeDataString(response.RevisionId), Uri.EscapeDataString(s3Key));
            var answer = await networkService.GetAsync(new Uri(new Uri(endPoint), path).ToString(), token, user);
            // The answer must be a JSON object with a "url" string. An empty answer, or a missing
            // or empty url, logs a warning and returns null.
            var url = string.IsNullOrEmpty(answer) ? null : JObject.Parse(answer)["url"]?.Value<string>();
            if (string.IsNullOrEmpty(url))
            {
                loggingService.LogWithExtra("No download address", new Dictionary<string, string> { { "code", response.Code } }, Category.Warn, Priority.High);
                return null;
            }
            // The response also receives download progress when it implements
            // IProgress<DownloadBytesProgress>; otherwise null is passed.
            return await networkService.GetFileAsync(url, token, user, response as IProgress<DownloadBytesProgress>);
        }

        /// <summary>
        /// Checks the archive (CRC32, version), stores it in its revision folder, extracts its
        /// SQLite files (branding: everything), then records the document. A bad archive is
        /// refused and leaves nothing behind.
        /// </summary>
        public async Task<bool> InstallDocumentAsync(IDocumentResponse response, IFile tempFile, CancellationToken token = default(CancellationToken))
        {
            if (tempFile == null)
            {
                // A missing temporary file, for example from a failed download, means there is
                // nothing to install.
                return false;
            }

            var isBranding = response.IsBranding();
            byte[] checksum;
            using (var stream = await tempFile.OpenAsync(FileAccess.Read, token))
            {
                // The metadata is read from the temporary file before anything is copied. The
                // checksum kept for the record is the one the archive predicts.
                var metadata = VFFMetadata.ObtainMetadata(stream);
                checksum = metadata.PredictedChecksum;
                // A rejected version or a checksum mismatch deletes the temporary file and returns
                // false before any folder is touched.
                if (!metadata.IsVersionValid || !metadata.CalculatedChecksum.SequenceEqual(metadata.PredictedChecksum))
                {
                    loggingService.LogWithExtra("Refused archive", new Dictionary<string, string> { { "code", response.Code }, { "version", metadata.Version.ToString() } }, Category.Warn, Priority.High);
                    await tempFile.DeleteAsync();
                    return false;
                }
            }

            var common = await CommonFolderAsync(token);
            var root = await common.CreateFolderAsync(response.GetDocumentFolderName(), CreationCollisionOption.OpenIfExists, token);
            // Whether the revision folder existed is checked before it is opened or created, so a
            // failed install deletes only a folder it made itself; a reinstall over an existing
            // revision keeps that folder.
            var existed = await root.CheckExistsAsync(response.RevisionId) == ExistenceCheckResult.FolderExists;
            var revision = await root.CreateFolderAsync(response.RevisionId, CreationCollisionOption.OpenIfExists, token);
            try
            {
                var vff = await revision.CreateFileAsync(response.GetContentVFFFileName(), CreationCollisionOption.ReplaceExisting, token);
                using (var source = await tempFile.OpenAsync(FileAccess.Read, token))
                using (var target = await vff.OpenAsync(FileAccess.ReadAndWrite, token))
                {
                    // The target is emptied before the copy, so no bytes of an earlier, longer
                    // file remain after a shorter archive is written.
                    target.SetLength(0);
                    await source.CopyToAsync(target, 81920, token);
                }
                // The temporary file is deleted as soon as the copy completes, so a failure in a
                // later step cannot leave it behind.
                await tempFile.DeleteAsync();

                var index = await revision.CreateFileAsync("index-temp.sqlite", CreationCollisionOption.ReplaceExisting, token);
                await VFFUtils.ExtractVFFIndexAsync(vff, index);
                // isBranding and its negation are both passed, so exactly one of the two flags is
                // set for each kind of document. The temporary index is deleted only when
                // expansion succeeds.
                await dataExpansionService.ExpandVffDataAsync(root, vff, index, response.RevisionId, isBranding, !isBranding, true, token);
                await index.DeleteAsync();
            }
            catch (Exception e)
            {
                // Any exception, cancellation included, is logged and reported as false rather
                // than thrown.
                loggingService.LogException(e, "Install of " + response.Code + " failed");
                if (!existed)
                {
                    await revision.DeleteAsync();
                }
                return false;
            }

            // The other revisions of this code are collected before AddOrUpdateDocument changes
            // the saved record.
            var previous = documentService.GetSavedHDocuments(Owner).Where(d => d.Code == response.Code && d.RevisionId != response.RevisionId).ToList();
            AddOrUpdateDocument(response, checksum);
            foreach (var old in previous)
            {
                var folder = await GetRevisionFolderAsync(old);
                // The revision is compared again at deletion time, so the folder of the revision
                // just installed is never removed.
                if (folder != null && old.RevisionId != response.RevisionId)
                {
                    await folder.DeleteAsync();
                }
            }
            documentService.ResetDocuments();
            return true;
        }

        public Task<TableContentSection> CreateBrandingSectionAsync(IDocument branding, CancellationToken token = default(CancellationToken))
        {
            // Without a branding document the title falls back to "Support Info" and the revision
            // is null.
            return Task.FromResult(new TableContentSection
            {
                Anchor = string.Empty,
                FileName = DocunetConstants.BrandingPath,
                Title = branding?.Response?.Title ?? "Support Info",
                DocumentCode = DocunetConstants.BrandingCode,
                DocumentRevision = branding?.RevisionId
            });
        }

        public TableContentSection CreateCrewnetSectionAsync(IDocument document, CancellationToken token = default(CancellationToken))
        {
            // Built at once and returned directly: the notice's code is the anchor and the CrewNet
            // viewer page is the file.
            return new TableContentSection
            {
                Anchor = document.Code,
                FileName = DocunetConstants.CrewNetViewerHtml,
                Title = document.TableTitle,
                DocumentCode = document.Code,
                DocumentRevision = document.RevisionId
            };
        }
        #endregion

        #region Records
        public IDocument GetDocument(string code, string owner = null, string revisionId = null)
        {
            var candidates = documentService.Documents.Where(d => d.Code == code && (owner == null || d.Owner == owner)).ToList();
            // With no revision given, the latest LastInstalled wins; for example, revision 3
            // installed at t1 and revision 4 installed at t2 > t1 give revision 4. With a revision
            // given, the result is the first match or null.
            return revisionId == null
                ? candidates.OrderByDescending(d => d.LastInstalled).FirstOrDefault()
                : candidates.FirstOrDefault(d => d.RevisionId == revisionId);
        }

        /// <summary>
        /// The asked revision when installed, otherwise the effective one. Effective is true when
        /// the code is in the library but the selected tags hide it, as the library list does; the
        /// document is then null.
        /// </summary>
        public (IDocument Document, bool Effective) GetDocumentWithEffectiveRevisionID(string code, string owner = null, string revisionId = null)
        {
            // The asked revision respects owner, but the effective revision is chosen from every
            // owner's records of this code.
            var asked = revisionId == null ? null : GetDocument(code, owner, revisionId);
            var revisions = documentService.Documents.Where(d => d.Code == code).ToList();
            var effective = GetEffectiveRevisionId(revisions);
            var document = asked ?? revisions.FirstOrDefault(d => d.RevisionId == effective);
            // The document counts as hidden only when the code has some revision, at least one tag
            // is selected, and the chosen document is not an HDocument whose tags pass
            // CheckIfTagsSelected. So a document of another type is hidden whenever any tag is
            // selected, and with no tags selected nothing is hidden.
            var hidden = revisions.Count > 0 && tagService.SelectedTags.Count > 0 && !(document is HDocument tagged && tagService.CheckIfTagsSelected(tagged.TagList.ToArray()));
            return (hidden ? null : document, hidden);
        }

        public IList<IDocument> GetDocumentsByFilter(IDocument document, int selectedFilter)
        {
            // Branding is never listed. Doc scope keeps only the given code and revision, Group
            // scope keeps the given document's group, and any other value keeps all of them. A
            // null document gives an empty list for both scopes.
            var all = documentService.Documents.Where(d => !d.IsBranding()).ToList();
            switch (selectedFilter)
            {
                case DocumentScope.Doc:
                    return all.Where(d => document != null && d.Code == document.Code && d.RevisionId == document.RevisionId).ToList();
                case DocumentScope.Group:
                    return all.Where(d => document != null && d.Group == document.Group).ToList();
                default:
                    return all;
            }
        }

        public IDocument AddOrUpdateDocument(IDocumentResponse response, byte[] checksum = null)
        {
            // Matched by code alone among the owner's saved records, so a new revision updates the
            // single record for that code instead of adding a second one. A null checksum keeps
            // the stored one.
            var existing = documentService.GetSavedHDocuments(Owner).FirstOrDefault(d => d.Code == response.Code);
            return existing == null ? AddDocument(response, checksum) : UpdateDocument(response, checksum ?? existing.Checksum, existing);
        }

        public IDocument AddDocument(IDocumentResponse response, byte[] checksum)
        {
            var now = DateTimeOffset.Now;
            // All three timestamps get the same "now"; the response is prepared (owner, key,
            // groups) before the manual service stores both.
            var placeholder = new HDocument { Owner = Owner, Created = now, LastDownloaded = now, LastInstalled = now, Checksum = checksum };
            PrepareResponse(response);
            return manualService.AddDocument(placeholder, response);
        }

        public HDocument AddDocument(Document oldDocument, IDocumentResponse response)
        {
            PrepareResponse(response);
            return manualService.AddDocument(oldDocument, response);
        }

        /// <summary>
        /// Reuses the stored group with the same server id, so a group is stored once.
        /// </summary>
        public HGroupDocumentResponse AddOrUpdateGroup(HGroupDocumentResponse response)
        {
            // Matched on the server's numeric id, not the stored string key; copying the stored
            // key makes the save overwrite that row.
            var stored = documentService.GetHGroupResponses(Owner).FirstOrDefault(g => g.id == response.id);
            response.Owner = Owner;
            if (stored != null)
            {
                response.Id = stored.Id;
            }
            if (response.Parent is HGroupDocumentResponse parent)
            {
                // The parent is resolved and saved before this group, recursively, so each stored
                // ancestor is reused; for example, group 5 under group 2 saves group 2 first, then
                // group 5.
                response.Parent = AddOrUpdateGroup(parent);
            }
            documentService.SaveDocument(response);
            return response;
        }

        /// <summary>
        /// Points the document at the installed revision and its new response; metadata-only
        /// changes keep the revision and record no history.
        /// </summary>
        public IDocument UpdateDocument(IDocumentResponse response, byte[] checksum, IDocument document)
        {
            // The given object is used when it is an HDocument; otherwise the first saved record
            // with its code is used, and First throws if there is none.
            var hDocument = document as HDocument ?? documentService.GetSavedHDocuments(Owner).First(d => d.Code == document.Code);
            PrepareResponse(response);
            // The old response row is deleted only when the new response has a different key, so
            // saving the same response again keeps its row.
            if (hDocument.Contents is HDocumentResponse oldResponse && oldResponse.Id != (response as HDocumentResponse)?.Id)
            {
                persistenceService.DeleteRecord(oldResponse);
            }
            hDocument.Contents = response as HDocumentResponse;
            hDocument.RevisionId = response.RevisionId;
            hDocument.Checksum = checksum;
            hDocument.Changed = true;
            hDocument.NextAction = null;
            // Changed is set, NextAction is cleared and LastInstalled moves to now for every
            // update, metadata-only ones included.
            hDocument.LastInstalled = DateTimeOffset.Now;
            persistenceService.UpdateRecord(hDocument);
            // No history event is added for branding or for responses whose Action is the metadata
            // flag.
            if (!response.IsBranding() && response.Action != DocunetConstants.MetadataFlag)
            {
                updateHistoryService.AddInstallHistoryEvent(hDocument);
            }
            return hDocument;
        }

        private void PrepareResponse(IDocumentResponse response)
        {
            // Only HDocumentResponse is changed: the owner is set, an empty key gets a new GUID so
            // the row has one, and the parent group is replaced by its stored form. Other response
            // types pass through unchanged.
            if (response is HDocumentResponse hResponse)
            {
                hResponse.Owner = Owner;
                if (string.IsNullOrEmpty(hResponse.Id))
                {
                    hResponse.Id = Guid.NewGuid().ToString();
                }
                if (hResponse.Parent is HGroupDocumentResponse parent)
                {
                    hResponse.Parent = AddOrUpdateGroup(parent);
                }
            }
        }

        public void TruncateUpdateHistory()
        {
            // Entries installed before this cut-off are removed one at a time; for example, with a
            // limit of 6, anything installed more than six months before now goes.
            var limit = DateTimeOffset.Now.AddMonths(-DocunetConstants.UPDATEHISTORYMONTHS);
            foreach (var history in documentService.GetUpdateHistory().Where(h => h.LastInstalled < limit))
            {
                documentService.Remove(history);
            }
        }

        public void AddDeletedDocumentToUpdateHistory(IDocument document) => manualService.AddDeletedDocumentToUpdateHistory(document);

        public void NotifyUpdateHistory() => RaisePropertyChanged(nameof(UpdateHistory));

        /// <summary>
        /// The most recently installed of the revisions.
        /// </summary>
        public string GetEffectiveRevisionId(List<IDocument> revisions)
        {
            // Null for a null or empty list; when install times tie, the first one in list order
            // wins, because OrderByDescending keeps the original order of equal items.
            return revisions?.OrderByDescending(d => d.LastInstalled).FirstOrDefault()?.RevisionId;
        }

        public void ClearChangedFlagOnDocument(IDocument document)
        {
            // Saved only when the flag actually changes, so a document that is already cleared
            // causes no write; records of other types are left alone.
            if (document is HDocument hDocument && hDocument.Changed)
            {
                hDocument.Changed = false;
                persistenceService.UpdateRecord(hDocument);
            }
        }
        #endregion

        #region Manual index
        private IList<T> QueryManual<T>(IDocument document, string sql, params object[] args)
        {
            // Opens the revision's own SQLite index on every call and closes it afterwards.
            using (var database = new SQLiteConnection(storageService.GetAbsolutePathOfManualSqLite(document.Code, document.RevisionId), typeof(T).Name))
            {
                // A null result becomes an empty list, so FirstOrDefault in the callers gives null
                // instead of failing.
                return database.Query<T>(sql, args) ?? new List<T>();
            }
        }

        public PageTable GetPageFromIndex(IDocument document, long index)
        {
            return QueryManual<PageTable>(document, "select * from page_table where page_table.page_seq = ? limit 1", index).FirstOrDefault();
        }

        public AnchorTable GetAnchorFromIndexPDF(IDocument document, long index)
        {
            var page = GetPageFromIndex(document, index);
            // Goes from page sequence to the page's file name to the first anchor row of that
            // file, and gives null when the page is unknown. A null file name is replaced by an
            // empty string before the IS comparison.
            return page == null ? null : QueryManual<AnchorTable>(document, "select * from anchor_table where anchor_table.filename is ? limit 1", page.FileName ?? string.Empty).FirstOrDefault();
        }

        public AnchorTable GetAnchorTableFromAnchor(string anchor, IDocument document)
        {
            return QueryManual<AnchorTable>(document, "select * from anchor_table where anchor_table.anchor is ? limit 1", anchor ?? string.Empty).FirstOrDefault();
        }

        public AnchorTable GetFirstAnchorTable(IDocument document)
        {
            // The first row in the table's stored order, since no ORDER BY is given.
            return QueryManual<AnchorTable>(document, "select * from anchor_table limit 1").FirstOrDefault();
        }

        public PageTable GetIndexForPage(IDocument document, string fileName) => manualService.GetIndexForPage(document, fileName);

        public string GetAnchorFromFile(IDocument document, string fileName)
        {
            return QueryManual<AnchorTable>(document, "select * from anchor_table where anchor_table.filename is ? limit 1", fileName ?? string.Empty).FirstOrDefault()?.Anchor;
        }

        public Task<string> LookUpTitle(IDocument currentDocument, string sectionId)
        {
            // Runs the lookup on the thread pool; null when the anchor has no toc_section row.
            return Task.Run(() => QueryManual<TableContentSection>(currentDocument, "select * from toc_section where toc_section.anchor is ? limit 1", sectionId ?? string.Empty).FirstOrDefault()?.Title);
        }
        #endregion

        #region Thumbnails
        /// <summary>
        /// A page thumbnail of a PDF document, when its archive holds one
        /// (thumbnails/&lt;index&gt;.png); null otherwise.
        /// </summary>
        public async Task<ImageSource> LoadThumbnail(IDocument document, PDFThumbnail thumbnail, CancellationToken token = default(CancellationToken))
        {
            var folder = await GetRevisionFolderAsync(document);
            // A missing revision folder, thumbnails folder or image file gives null and leaves the
            // thumbnail object unchanged.
            if (folder == null || await folder.CheckExistsAsync(DocunetConstants.Thumbnails) != ExistenceCheckResult.FolderExists)
            {
                return null;
            }
            var thumbnails = await folder.GetFolderAsync(DocunetConstants.Thumbnails, token);
            // For example, index 3 loads thumbnails/3.png.
            var name = thumbnail.Index + ".png";
            if (await thumbnails.CheckExistsAsync(name) != ExistenceCheckResult.FileExists)
            {
                return null;
            }
            var path = (await thumbnails.GetFileAsync(name, token)).Path;
            // The thumbnail object is updated in place (Source and IsLoaded) as well as returned.
            thumbnail.Source = ImageSource.FromFile(path);
            thumbnail.IsLoaded = true;
            return thumbnail.Source;
        }

        public async Task ExpandThumbnailVffDataAsync(IDocument document, List<PDFThumbnail> thumbnails, CancellationToken token = default(CancellationToken))
        {
            foreach (var thumbnail in thumbnails)
            {
                // Thumbnails are expanded one at a time in list order; cancellation stops between
                // items without throwing, and items already expanded stay expanded.
                if (token.IsCancellationRequested)
                {
                    return;
                }
                await dataExpansionService.ExpandReferenceDataAsync(document, DocunetConstants.Thumbnails + "/" + thumbnail.Index + ".png", token);
            }
        }
        #endregion

        #region CrewNet
        private async Task<IFolder> NoticesFolderAsync()
        {
            // Creates crewnet and crewnet/notices when they are missing, so the result is always a
            // folder.
            var crewnet = await (await CommonFolderAsync()).CreateFolderAsync(DocunetConstants.CrewnetFolder, CreationCollisionOption.OpenIfExists);
            return await crewnet.CreateFolderAsync(DocunetConstants.CrewnetNoticesFolder, CreationCollisionOption.OpenIfExists);
        }

        public async Task DeleteExpiredCrewNetPdfFile(int expiredCrewNetId)
        {
            var folder = await NoticesFolderAsync();
            // For example, notice 42 maps to noticeID_42.pdf; if the file is missing, nothing
            // happens and no error is raised.
            var name = "noticeID_" + expiredCrewNetId + ".pdf";
            if (await folder.CheckExistsAsync(name) == ExistenceCheckResult.FileExists)
            {
                await (await folder.GetFileAsync(name)).DeleteAsync();
            }
        }

        public void AddOrUpdateCrewNetDocument(CrewNetDocumentResponse crewNetDocumentResponse)
        {
            var owner = Owner;
            // Matched by the notice's numeric id among the current owner's notices.
            var existing = documentService.GetSavedCrewNetDocuments(owner).FirstOrDefault(d => d.id == crewNetDocumentResponse.id);
            crewNetDocumentResponse.Owner = owner;
            var now = DateTimeOffset.Now;
            if (existing == null)
            {
                // A new record gets a fresh key. An empty read date is stored as null, and a
                // notice that arrives already read is marked as synced.
                existing = new CrewNetDocument
                {
                    Id = Guid.NewGuid().ToString(),
                    Owner = owner,
                    id = crewNetDocumentResponse.id,
                    Created = now,
                    dateRead = string.IsNullOrEmpty(crewNetDocumentResponse.dateRead) ? null : crewNetDocumentResponse.dateRead,
                    noticeSynced = !string.IsNullOrEmpty(crewNetDocumentResponse.dateRead)
                };
            }
            else if (existing.Contents is CrewNetDocumentResponse old)
            {
                // An update reuses the previous response's key, so the save overwrites that row; a
                // response with no key then gets a new GUID.
                crewNetDocumentResponse.Id = old.Id;
            }
            if (string.IsNullOrEmpty(crewNetDocumentResponse.Id))
            {
                crewNetDocumentResponse.Id = Guid.NewGuid().ToString();
            }
            existing.Contents = crewNetDocumentResponse;
            existing.RevisionId = crewNetDocumentResponse.RevisionId;
            existing.LastDownloaded = now;
            // Whether new or updated, the record gets the response's revision, both times set to
            // now, and the Changed flag.
            existing.LastInstalled = now;
            existing.Changed = true;
            documentService.SaveDocument(existing);
        }

        /// <summary>
        /// Fetches the notice's PDF into crewnet/notices/noticeID_&lt;id&gt;.pdf and records the notice.
        /// </summary>
        public async Task InstallCrewNetDocumentPDF(string uri, CrewNetDocumentResponse crewNetDocumentResponse, CancellationToken token = default(CancellationToken))
        {
            var file = await networkService.GetFileAsync(uri, token, userService.CurrentUser, crewNetDocumentResponse as IProgress<DownloadBytesProgress>);
            // If the download gives no file, nothing is written and nothing is recorded.
            if (file == null)
            {
                return;
            }
            var folder = await NoticesFolderAsync();
            // Saved under the response's UpdateFileName. The notice is recorded only after the PDF
            // has been copied and the temporary file deleted.
            var target = await folder.CreateFileAsync(crewNetDocumentResponse.UpdateFileName, CreationCollisionOption.ReplaceExisting, token);
            using (var source = await file.OpenAsync(FileAccess.Read, token))
            using (var stream = await target.OpenAsync(FileAccess.ReadAndWrite, token))
            {
                stream.SetLength(0);
                await source.CopyToAsync(stream, 81920, token);
            }
            await file.DeleteAsync();
            AddOrUpdateCrewNetDocument(crewNetDocumentResponse);
        }

        public IDocument GetCrewNetDocument(int noticeID)
        {
            // Matches the numeric notice id for the current owner only; null when the notice is
            // not stored.
            return documentService.GetSavedCrewNetDocuments(Owner).FirstOrDefault(d => d.id == noticeID);
        }

        /// <summary>
        /// Marks the notice read now (Unix milliseconds); the receipt is sent by the update service.
        /// </summary>
        public void UpdateCrewNetDocumentWithCurrentDate(CrewNetDocument crewnetDocument)
        {
            // Stored as text in invariant culture; for example, a read one second after the Unix
            // epoch stores "1000".
            crewnetDocument.dateRead = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString(CultureInfo.InvariantCulture);
            crewnetDocument.noticeSynced = false;
            documentService.SaveDocument(crewnetDocument);
        }
        #endregion
    }
}
