/*
 * Network contract used by the core for registration checks, licence checks, HTTP calls that may
 * download files, and connectivity tests. GlobalHeaders and InstalllationId hold state that the
 * implementation shares across calls, and ResetNetworkForNewUser clears per-user networking.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using PCLStorage;
using Dordetro.Core.Model.AppData;
using Dordetro.Core.Model.Downloader;
using Dordetro.Core.Utilities.General;

namespace Dordetro.Core.Services.Interfaces
{
    public interface INetworkService
    {
        Dictionary<string, string> GlobalHeaders { get; }
        string InstalllationId { get; set; }
        /// <summary>
        /// DordetroPrismApplication.IsUserRegistered delegates here unless an app overrides it.
        /// </summary>
        Task<UserUtils.UserRegistered> IsUserRegistered(UserProfile user);
        Task<bool> GetCrewNetLicenceAsync(UserProfile user = null);
        /// <summary>
        /// Each request method defaults to no cancellation, a null user and no progress reporter,
        /// and can report progress as DownloadBytesProgress.
        /// </summary>
        Task<string> PostAsync(string uri, KeyValuePair<string, string>[] values = null, CancellationToken token = default(CancellationToken), UserProfile user = null, IProgress<DownloadBytesProgress> reporter = null);
        Task<string> GetAsync(string uri, CancellationToken token = default(CancellationToken), UserProfile user = null, IProgress<DownloadBytesProgress> reporter = null);
        Task<IFile> GetFileAsync(string uri, CancellationToken token = default(CancellationToken), UserProfile user = null, IProgress<DownloadBytesProgress> reporter = null);
        Task<string> PutAsyncContent(string uri, HttpContent content = null, CancellationToken token = default(CancellationToken), UserProfile user = null, IProgress<DownloadBytesProgress> reporter = null);
        /// <summary>
        /// Returns an HttpClient for the given profile.
        /// </summary>
        HttpClient GetHttpClient(UserProfile user);
        bool CheckConnectivity();
        bool IsPubhubRunning(string pubhubEndPoint);
        void ResetNetworkForNewUser();
    }
}
