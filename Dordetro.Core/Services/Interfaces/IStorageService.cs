/*
 * Storage contract for the app's local and common folders, permission requests, temporary files,
 * log files and the SQLite paths of a manual revision. Init must complete before the folders are
 * used, as the profile restore awaits it before reading CommonStorageDirectory.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using PCLStorage;

namespace Dordetro.Core.Services.Interfaces
{
    public interface IStorageService
    {
        string DateFormat { get; }
        bool Initialised { get; }
        IFolder LocalStorageDirectory { get; }
        /// <summary>
        /// This is settable, unlike the local folder. It is the parent of each device id's folder
        /// that the profile restore moves.
        /// </summary>
        IFolder CommonStorageDirectory { get; set; }
        Task Init();
        Task<bool> GetStoragePermissions();
        Task<bool> GetMediaPermissions();
        bool CheckIfAllPermissionRequested(IList<bool> permissonList);
        /// <summary>
        /// The default expiration is TimeSpan.Zero, and the default token never cancels.
        /// </summary>
        Task<IFile> GenerateTemporaryFileAsync(TimeSpan expiration = default(TimeSpan), CancellationToken token = default(CancellationToken));
        Task<IFolder> GetContextualFolderAsync(IFolder folder, CancellationToken token = default(CancellationToken));
        Task<IFolder> GetContextualFolderAsyncForDifferentUser(IFolder folder, string DeviceID, CancellationToken token = default(CancellationToken));
        Task<IFolder> GetContextualCommonAsync(CancellationToken token = default(CancellationToken));
        Task<IFile> GetLogFile();
        Task<byte[]> GetByteArrayFromCrewnetNotice(string filename);
        Task<IFile> ZipLogFiles();
        Task<IFolder> GetRootFolderFromDocumentAsync(string documentFolderName, CancellationToken token = default(CancellationToken));
        /// <summary>
        /// These three path methods each take a code and a revision id and return one SQLite file
        /// path.
        /// </summary>
        string GetAbsolutePathOfManualSqLite(string code, string revisionId);
        string GetAbsolutePathOfContentSqLite(string code, string revisionId);
        string GetAbsolutePathOfFTSSqlLite(string code, string revisionId);
    }
}
