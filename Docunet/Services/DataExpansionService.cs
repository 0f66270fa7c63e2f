/*
 * Unpacks files stored compressed inside VFF archives into a document's folders. The
 * document-level overload resolves the content and manual SQLite paths and the root and revision
 * folders, then hands off to the folder-level overload. That overload reads referenced_files from
 * the manual database and looks up each name's vff_index row in the content database. Each row
 * found goes to ExpandVFFDataAsync, which picks a target folder, seeks to the row's offset in the
 * archive and inflates the stated number of bytes into the target file. ExpandVffDataAsync instead
 * expands every index row that belongs to one archive. All queries are built as strings, with
 * quotes doubled by EscapeSqlLiteral.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;
using PCLStorage;
using Prism.Logging;
using Docunet.Extensions;
using Docunet.External;
using Docunet.Model.Documents;
using Dordetro.Core.Extensions;
using Dordetro.Core.Services.Interfaces;
using Dordetro.Core.Utilities.General;

namespace Docunet.Services
{
    /// <inheritdoc />
    public class DataExpansionService : IDataExpansionService, IVFFExpanderService
    {
        /// <inheritdoc />
        public class NothingToExpandException : Exception
        {
            /// <inheritdoc />
            public NothingToExpandException(string message) : base(message)
            {
            }
        }

        private readonly ILoggingService loggingService;
        private readonly IDocumentService documentService;
        private readonly IStorageService storageService;

        /// <inheritdoc />
        public DataExpansionService(ILoggingService loggingService, IDocumentService documentService, IStorageService storageService)
        {
            this.loggingService = loggingService;
            this.documentService = documentService;
            this.storageService = storageService;
        }

        /// <inheritdoc />
        public async Task ExpandReferenceDataAsync(IDocument document, string fileName = null, CancellationToken token = default)
        {
            // A null document is ignored without logging, so the caller gets a completed task and
            // nothing is expanded.
            if (document == null)
                return;

            var response = document.Response;
            // Documents whose code is BRANDING stop here, and nothing is expanded for them.
            if (response.Code.Equals("BRANDING"))
                return;

            // Both paths come from the code and revision. Below, the manual database supplies
            // referenced_files and the content database supplies vff_index rows, which give
            // archive, offset and length.
            var contentPath = storageService.GetAbsolutePathOfContentSqLite(response.Code, response.RevisionId);
            var manualPath = storageService.GetAbsolutePathOfManualSqLite(response.Code, response.RevisionId);

            var rootFolder = await storageService.GetRootFolderFromDocumentAsync(document.Response.GetDocumentFolderName(), token).ConfigureAwait(true);
            // The revision folder is opened here, not created, under the document's root folder.
            var revisionFolder = await rootFolder.GetFolderAsync(document.Response.RevisionId, token);

            // When a specific file is asked for and already sits in the revision folder, the whole
            // expansion is skipped, including the files it references.
            if (!string.IsNullOrEmpty(fileName) && await revisionFolder.CheckExistsAsync(fileName) == ExistenceCheckResult.FileExists)
            {
                loggingService.Log("Page already existed", Category.Info, Priority.High);
                return;
            }

            // Elapsed time is logged in seconds rounded to three places, e.g. 1.23456 s is logged
            // as 1.235.
            var startTime = DateTime.Now;
            this.loggingService.LogWithExtra(
                "Expanding reference data",
                new Dictionary<string, string> { { "code", document.Response.Code } });
            await this.ExpandReferenceDataAsync(rootFolder, revisionFolder, document.Response.RevisionId, fileName, contentPath, manualPath, token);
            this.loggingService.LogWithExtra(
                "Expanded reference data complete",
                new Dictionary<string, string> { { "time", Math.Round(DateTime.Now.Subtract(startTime).TotalSeconds, 3).ToString() } });
        }

        /// <inheritdoc />
        public async Task ExpandReferenceDataAsync(IFolder rootFolder, IFolder revisionFolder, string revisionId, string fileName, string contentPath, string manualPath, CancellationToken token = default)
        {
            this.loggingService.LogWithExtra(
                "Expanding Referenced data",
                new Dictionary<string, string> { { "fileName", fileName }, { "content", contentPath }, { "manual", manualPath } });

            IList<ReferencedFiles> files = new List<ReferencedFiles>();
            // The connection is disposed at the end of the using block, so the manual database is
            // closed before any archive is read.
            using (var manualConnection = new SQLiteConnection(manualPath, "ExpandReferenceDataAsync"))
            {
                // Without fileName, the query picks rows whose container_file is null. With a
                // fileName, it picks the rows contained in that file. SQLite's IS acts like = for
                // non-null values and also matches null, so it serves both forms.
                files = manualConnection.Query<ReferencedFiles>(
                    string.IsNullOrWhiteSpace(fileName)
                        ? "select * from referenced_files where referenced_files.container_file is null"
                        : "select * from referenced_files where referenced_files.container_file is '" +
                          EscapeSqlLiteral(fileName) + "'");
            }

            // Referenced files are expanded before the requested file itself. A referenced name
            // that has no vff_index row is skipped silently.
            foreach (var par in files)
            {
                IList<DordetroFileIndex> vffIndexes = new List<DordetroFileIndex>();
                using (var contentConnection = new SQLiteConnection(contentPath, "ExpandReferenceDataAsync"))
                {
                    // limit 1 keeps only the first index row for a name, so any further rows with
                    // the same name are ignored.
                    vffIndexes = contentConnection.Query<DordetroFileIndex>(
                        "select * from vff_index where vff_index.vff_filename is '" + EscapeSqlLiteral(par.ReferencedFile) +
                        "' limit 1");
                }

                if (vffIndexes?.Count > 0)
                {
                    var index = vffIndexes[0];
                    // Stored separators are normalised by CorrectSeperator before the name is used
                    // to locate folders.
                    index.VFFFileName = StringUtils.CorrectSeperator(index.VFFFileName);
                    // VFFArchiveFile names the archive, inside the revision folder, that holds
                    // this file's compressed bytes.
                    var file = await revisionFolder.GetFileAsync(index.VFFArchiveFile, token);
                    // isBranding is false. overwrite is true only in the top-level pass with no
                    // fileName; otherwise existing files are not deleted first, though their
                    // contents are still rewritten when the row has bytes.
                    await ExpandVFFDataAsync(rootFolder, file, index, revisionId, false, string.IsNullOrWhiteSpace(fileName)).ConfigureAwait(true);
                }
            }

            // With a fileName, the requested file itself is expanded after its references, also
            // with overwrite off.
            if (!string.IsNullOrWhiteSpace(fileName))
            {
                IList<DordetroFileIndex> vffIndexes = new List<DordetroFileIndex>();
                using (var contentConnection = new SQLiteConnection(contentPath, "ExpandReferenceDataAsync"))
                {
                    vffIndexes = contentConnection.Query<DordetroFileIndex>(
                        "select * from vff_index where vff_index.vff_filename is '" + EscapeSqlLiteral(fileName) + "' limit 1");
                }

                if (vffIndexes?.Count > 0)
                {
                    var index = vffIndexes[0];
                    index.VFFFileName = StringUtils.CorrectSeperator(index.VFFFileName);
                    var file = await revisionFolder.GetFileAsync(index.VFFArchiveFile, token);
                    await this.ExpandVFFDataAsync(rootFolder, file, index, revisionId, false, false).ConfigureAwait(true);
                }
            }

            this.loggingService.LogWithExtra(
                "Finished Expanding Referenced data",
                new Dictionary<string, string> { { "fileName", fileName }, { "content", contentPath }, { "manual", manualPath } });
        }

        /// <inheritdoc />
        public async Task ExpandVffDataAsync(IFolder root, IFile vffFile, IFile sqliteFile, string revision, bool isBranding, bool sqliteOnly = false, bool overwrite = true, CancellationToken token = default)
        {
            var start = DateTime.Now;
            loggingService.LogWithExtra(
                "Expanding VFF",
                new Dictionary<string, string> { { "file", vffFile.Path }, { "sqlite", sqliteFile.Path } },
                Category.Info,
                Priority.Low);

            IList<DordetroFileIndex> index = new List<DordetroFileIndex>();
            using (var sourceConnection = new SQLiteConnection(sqliteFile.Path, "ExpandVffDataAsync"))
            {
                // Rows are chosen by exact archive name, so every file stored in vffFile is
                // listed.
                var sql = "select * from vff_index where vff_index.vff_archive_file = '" + EscapeSqlLiteral(vffFile.Name) + "'";
                if(sqliteOnly)
                {
                    // sqliteOnly narrows the rows to file names ending in .sqlite.
                    sql += " and vff_index.vff_filename like '%.sqlite'";
                }
                // The final SQL is logged before it runs, including the escaped archive name.
                loggingService.LogWithExtra("SQL for Expand VFF", new Dictionary<string, string> { { "sql", sql } });

                index = sourceConnection.Query<DordetroFileIndex>(sql);
            }

            // A null or empty result only logs No rows to expand; nothing is thrown.
            if (index != null && index.Count > 0)
            {
                // All is used only for its side effect. The lambda rewrites each row's VFFFileName
                // and returns true, so the walk never stops early and every row is normalised
                // before any expansion starts.
                index.All(r => { r.VFFFileName = StringUtils.CorrectSeperator(r.VFFFileName); return true; });

                foreach (var row in index)
                {
                    loggingService.LogWithExtra("Expanding VFF", new Dictionary<string, string> { { "File", row.VFFFileName ?? "" } });

                    // Rows are expanded one after another, and the archive is opened again for
                    // each row.
                    await this.ExpandVFFDataAsync(root, vffFile, row, revision, isBranding, overwrite, token);
                }
            }
            else
            {
                loggingService.LogWithExtra("Expanding VFF", new Dictionary<string, string> { { "message", "No rows to expand" } });
            }

            loggingService.LogWithExtra("Finished expanding VFF", new Dictionary<string, string> { { "file", vffFile.Path }, { "time", Math.Round(DateTime.Now.Subtract(start).TotalSeconds, 3).ToString() } }, Category.Info, Priority.Low);
        }

        /// <inheritdoc />
        public async Task ExpandVFFDataAsync(IFolder root, IFile vffFile, DordetroFileIndex row, string revisionId, bool isBranding, bool overwrite = true, CancellationToken token = default)
        {
            var start = DateTime.Now;
            loggingService.LogWithExtra(
                "Attempting to expand file",
                new Dictionary<string, string> { { "filename", row.VFFFileName } },
                Category.Info,
                Priority.Low);

            // The revision folder under root is created or opened for every row, even when the
            // file is written elsewhere.
            var folder = await root.CreateFolderAsync(revisionId, CreationCollisionOption.OpenIfExists, token);

            IFolder tempFolder;

            // A name ending in xamarin.js is redirected. The row's name becomes device.js, and the
            // target folder is a js folder directly under root rather than the revision folder.
            if (row.VFFFileName.EndsWith("xamarin.js"))
            {
                loggingService.Log("Found Xamarin JS file.Extracting to correct location...", Category.Info, Priority.Low);
                row.VFFFileName = "device.js";
                tempFolder = await root.CreateFolderAsync("js", CreationCollisionOption.OpenIfExists, token);
            }
            else if (isBranding)
            {
                // Branding files resolve their folder from root, using the row's full stored name.
                tempFolder = await root.WalkAndReturnFolderAsync(row.VFFFileName, token);
            }
            else
            {
                // All other files resolve their folder from the revision folder instead.
                tempFolder = await folder.WalkAndReturnFolderAsync(row.VFFFileName, token);
            }

            // OpenIfExists keeps an existing file; its stream is emptied before the new bytes are
            // written.
            var tmp = await tempFolder.CreateFileAsync(row.VFFFileNameWithoutFolder, CreationCollisionOption.OpenIfExists);

            // overwrite only decides whether the file is deleted and recreated first. For a row
            // with no bytes, the file stays in place, and a NothingToExpandException is logged but
            // not thrown.
            if (overwrite)
            {
                loggingService.LogWithExtra("Attempting to expand file", new Dictionary<string, string> { { "Deleting file:", tmp.Name }, { "Path:", tmp.Path } }, Category.Info, Priority.Low);

                if (row.VFFUncompressedLength > 0)
                {
                    // tmp is reassigned after recreation because the old handle refers to the
                    // deleted file.
                    await tmp.DeleteAsync();
                    tmp = await tempFolder.CreateFileAsync(row.VFFFileNameWithoutFolder, CreationCollisionOption.OpenIfExists);
                }
                else
                {
                    loggingService.LogException(new NothingToExpandException("There is nothing to expand"), "");
                }
            }

            loggingService.LogWithExtra("Attempting to expand file", new Dictionary<string, string> { { "Inflating from:", vffFile.Name }, { "to:", tmp.Name }, { "bytes:", row.VFFUncompressedLength.ToString() } }, Category.Info, Priority.Low);

            // Rows with zero or negative length are not inflated, so the target keeps what it
            // held, or stays empty if it was just created.
            if (row.VFFUncompressedLength > 0)
            {
                using (var fileStream = await vffFile.OpenAsync(FileAccess.Read))
                {
                    // Seeking before wrapping the stream makes the inflater start reading at this
                    // row's compressed data inside the shared archive.
                    fileStream.Position = row.VFFOffset;
                    // InflaterInputStream expects zlib-wrapped deflate data at that position.
                    using (var iis = new InflaterInputStream(fileStream))
                    using (var st = await tmp.OpenAsync(FileAccess.ReadAndWrite))
                    {
                        // Truncating matters when an existing, longer file was opened: otherwise
                        // bytes past the new data would remain.
                        st.SetLength(0);
                        // VFFUncompressedLength is passed as the number of bytes to copy from the
                        // inflater into the target.
                        iis.CopyStream(st, row.VFFUncompressedLength);
                    }
                }
            }

            loggingService.LogWithExtra(
                "Attempting to expand file",
                new Dictionary<string, string> { { "filename", row.VFFFileName }, { "Time", Math.Round(DateTime.Now.Subtract(start).TotalSeconds, 3).ToString() } },
                Category.Info,
                Priority.Low);
        }

        /// <summary>
        /// Doubles single quotes so a value stays inside its quoted SQL literal, e.g. it's becomes
        /// it''s. Null returns null, which concatenation turns into an empty literal ''.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value?.Replace("'", "''");
        }
    }
}
