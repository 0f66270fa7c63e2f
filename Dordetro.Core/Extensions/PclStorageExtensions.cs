/*
 * Copy, move, delete and path-walk helpers over PCLStorage's IFolder and IFile. The three public
 * folder operations first list a folder's direct files and subfolders, then hand them to the
 * recursive copy or move helpers. The contents land directly inside the target, not in a new
 * folder named after the source. Copy helpers recreate each folder and file with ReplaceExisting
 * and stream the bytes across, while move helpers use IFile.MoveAsync. The walk helpers turn a
 * relative path into folders, creating any that are missing on the way.
 */
using PCLStorage;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Dordetro.Core.Utilities.General;

namespace Dordetro.Core.Extensions
{
    public static class PclStorageExtensions
    {
        /// <summary>
        /// Take all sub-folders and files from existing folder and move it wholesale to the nominated target (copying is safer)
        /// </summary>
        public static async Task<bool> MoveThisFolderToTargetAsync(this IFolder folder, IFolder target, bool overwriteExisting = true, CancellationToken token = default(CancellationToken))
        {
            IList<IFile> files = await folder.GetFilesAsync(token);
            IList<IFolder> folders = await folder.GetFoldersAsync(token);

            // Files are copied, then deleted, before subfolders are handled. With
            // overwriteExisting false, items already in the target are skipped, yet they are still
            // deleted from the source.
            await CopyFilesToTargetAsync(files, target, overwriteExisting, token).ConfigureAwait(true);
            await DeleteAllFilesAsync(folder, token).ConfigureAwait(true);

            await CopyFoldersToTargetAsync(folders, target, overwriteExisting, token).ConfigureAwait(true);
            await DeleteAllFoldersAsync(folder, token).ConfigureAwait(true);

            // The emptied source folder itself is removed last.
            await folder.DeleteAsync(token);

            return true;
        }

        /// <summary>
        /// Relies on both source and target existing on same Store
        /// </summary>
        public static async Task<bool> MoveThisFolderToTargetWithoutCopyAsync(this IFolder folder, IFolder target, CancellationToken token = default(CancellationToken))
        {
            IList<IFile> files = await folder.GetFilesAsync(token);
            IList<IFolder> folders = await folder.GetFoldersAsync(token);

            // Unlike the copy variant there is no overwrite switch: files and folders with the
            // same names in the target are always replaced.
            await MoveFilesToTargetAsync(files, target, token).ConfigureAwait(true);
            await MoveFoldersToTargetAsync(folders, target, token).ConfigureAwait(true);

            await folder.DeleteAsync(token);

            return true;
        }

        /// <summary>
        /// Take everything from source folder, sub-folders, and files, and copy wholesale to target
        /// </summary>
        public static async Task<bool> CopyThisFolderToTargetAsync(this IFolder folder, IFolder target, bool overwriteExisting = true, CancellationToken token = default(CancellationToken))
        {
            IList<IFile> files = await folder.GetFilesAsync(token);
            IList<IFolder> folders = await folder.GetFoldersAsync(token);

            // The source is left untouched; only the target gains files and subfolders.
            await CopyFilesToTargetAsync(files, target, overwriteExisting, token).ConfigureAwait(true);
            await CopyFoldersToTargetAsync(folders, target, overwriteExisting, token).ConfigureAwait(true);

            return true;
        }

        /// <summary>
        /// Depth first: each subfolder's own subfolders go first, then its files, then the
        /// subfolder itself.
        /// </summary>
        private static async Task<bool> DeleteAllFoldersAsync(IFolder target, CancellationToken token = default(CancellationToken))
        {
            IList<IFolder> folders = await target.GetFoldersAsync().ConfigureAwait(true);
            foreach (IFolder folder in folders)
            {
                await DeleteAllFoldersAsync(folder, token);
                await DeleteAllFilesAsync(folder, token);
                await folder.DeleteAsync(token);
            }

            return true;
        }

        /// <summary>
        /// Deletes only the folder's direct files, not those in subfolders.
        /// </summary>
        private static async Task<bool> DeleteAllFilesAsync(IFolder target, CancellationToken token = default(CancellationToken))
        {
            IList<IFile> files = await target.GetFilesAsync(token);

            foreach (IFile file in files)
            {
                await file.DeleteAsync(token);
            }

            return true;
        }

        public static async Task<bool> CopyFilesToTargetAsync(IEnumerable<IFile> files, IFolder target, bool overwriteExisting = true, CancellationToken token = default(CancellationToken))
        {
            foreach (IFile file in files)
            {
                await CopyFileToTargetAsync(file, target, overwriteExisting, token);
            }

            return true;
        }

        public static async Task<bool> CopyFoldersToTargetAsync(IEnumerable<IFolder> folders, IFolder target, bool overwriteExisting, CancellationToken token = default(CancellationToken))
        {
            foreach (IFolder folder in folders)
            {
                await CopyFolderToTargetAsync(folder, target, overwriteExisting, token);
            }

            return true;
        }

        public static async Task<bool> CopyFolderToTargetAsync(IFolder folder, IFolder target, bool overwriteExisting = true, CancellationToken token = default(CancellationToken))
        {
            // When the folder already exists and overwriting is off, its whole subtree is skipped,
            // not merged.
            if (await target.CheckExistsAsync(folder.Name, token) == ExistenceCheckResult.FolderExists && !overwriteExisting)
            {
                return true;
            }

            // ReplaceExisting swaps out any existing folder of that name instead of merging into
            // it, so overwriting discards files that only the target had.
            IFolder newFolder = await target.CreateFolderAsync(folder.Name, CreationCollisionOption.ReplaceExisting, token);

            IList<IFolder> folders = await folder.GetFoldersAsync(token);
            IList<IFile> files = await folder.GetFilesAsync(token);
            // Subfolders are copied before this folder's files, each recursing into the new copy.
            foreach (IFolder subFolder in folders)
            {
                await CopyFolderToTargetAsync(subFolder, newFolder, overwriteExisting, token);
            }

            foreach (IFile file in files)
            {
                await CopyFileToTargetAsync(file, newFolder, overwriteExisting, token);
            }

            return true;
        }

        public static async Task<bool> CopyFileToTargetAsync(IFile file, IFolder target, bool overwriteExisting = true, CancellationToken token = default(CancellationToken))
        {
            if (await target.CheckExistsAsync(file.Name, token) == ExistenceCheckResult.FileExists && !overwriteExisting)
            {
                return true;
            }

            // The new file is created empty, opened for ReadAndWrite and filled from a read-only
            // stream of the source; the inner using closes the source before the target.
            IFile newFile = await target.CreateFileAsync(file.Name, CreationCollisionOption.ReplaceExisting, token);
            using (Stream newStream = await newFile.OpenAsync(PCLStorage.FileAccess.ReadAndWrite, token))
            {
                using (Stream stream = await file.OpenAsync(PCLStorage.FileAccess.Read, token))
                {
                    await stream.CopyToAsync(newStream);
                }
            }

            return true;
        }

        public static async Task<IFolder> WalkAndReturnFolderAsync(this IFolder folder, string newFileName, CancellationToken token = default(CancellationToken))
        {
            // A '/'-separated relative path is converted to the platform separator; the change
            // stays local to this method, so callers' strings are unaffected.
            newFileName = newFileName.Replace('/', PortablePath.DirectorySeparatorChar);
            string[] potentialFolders = StringUtils.GetPotentialFolders(newFileName);

            IFolder currentFolder = folder;
            foreach (var newFolder in potentialFolders)
            {
                // Missing folders are created and existing ones opened, so the walk builds any
                // absent part of the path and returns the deepest folder reached.
                if (await currentFolder.CheckExistsAsync(newFolder, token) != ExistenceCheckResult.FolderExists)
                {
                    currentFolder = await currentFolder.CreateFolderAsync(newFolder, CreationCollisionOption.OpenIfExists, token);
                }
                else
                {
                    currentFolder = await currentFolder.GetFolderAsync(newFolder, token);
                }
            }

            return currentFolder;
        }

        public static async Task<IFile> WalkAndReturnFileAsync(this IFolder folder, string newFileName, CancellationToken token = default(CancellationToken))
        {
            IFolder fileFolder = await folder.WalkAndReturnFolderAsync(newFileName, token);
            // Path.GetFileName sees the caller's original string, because the replace in
            // WalkAndReturnFolderAsync changed only that method's copy; e.g. "docs/a/b.txt" gives
            // "b.txt".
            string fileName = Path.GetFileName(newFileName);

            ExistenceCheckResult existsResult = await fileFolder.CheckExistsAsync(fileName, token);
            // A missing file yields null, even though the walk has already created the folders
            // leading to it.
            if (existsResult == ExistenceCheckResult.NotFound)
            {
                return null;
            }

            // OpenIfExists opens the file the check found instead of creating a new one.
            return await fileFolder.CreateFileAsync(fileName, CreationCollisionOption.OpenIfExists, token);
        }

        private static async Task MoveFilesToTargetAsync(IList<IFile> files, IFolder target, CancellationToken token)
        {
            foreach (IFile file in files)
            {
                // The destination is the target's path, the separator and the file's name; a
                // same-named file there is replaced.
                await file.MoveAsync($"{target.Path}{PortablePath.DirectorySeparatorChar}{file.Name}", NameCollisionOption.ReplaceExisting, token);
            }
        }

        private static async Task MoveFoldersToTargetAsync(IList<IFolder> folders, IFolder target, CancellationToken token)
        {
            foreach (IFolder folder in folders)
            {
                // Each source folder is recreated in the target. Its files move first, then its
                // subfolders recursively, and the emptied source folder is deleted.
                IFolder targetFolder = await target.CreateFolderAsync(folder.Name, CreationCollisionOption.ReplaceExisting, token);
                await MoveFilesToTargetAsync(await folder.GetFilesAsync(token), targetFolder, token);
                await MoveFoldersToTargetAsync(await folder.GetFoldersAsync(token), targetFolder, token);
                await folder.DeleteAsync(token);
            }
        }
    }
}
