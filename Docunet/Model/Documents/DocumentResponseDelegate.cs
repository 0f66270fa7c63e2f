/*
 * Turns raw download progress into display state on a document response, and decides whether a
 * response is hidden by a search filter. Report reads the lazily resolved web-view service on each
 * call and updates the response only while installs or updates are active. It picks one state from
 * the progress flags in a fixed priority, and writes the status text back only when update
 * reporting is enabled. ViolatesFilter returns true for responses that should be left out.
 */
using System;
using Docunet.Extensions;
using Docunet.Services;
using Newtonsoft.Json;
using Dordetro.Core.Model.Downloader;
using Dordetro.Core.Services;
using Device = Xamarin.Forms.Device;

namespace Docunet.Model.Documents
{
    public class DocumentResponseDelegate
    {
        private IDocunetWebViewService docunetWebViewService = null;
        /// <summary>
        /// Resolves the service on first use and caches it. Any exception from resolution is
        /// swallowed and the field stays null, so callers see null and the next access tries again.
        /// </summary>
        private IDocunetWebViewService DocunetWebViewService
        {
            get
            {
                if (docunetWebViewService == null)
                {
                    try
                    {
                        docunetWebViewService = (IDocunetWebViewService)Prism.PrismApplicationBase.Current?.Container?.Resolve(typeof(IDocunetWebViewService));
                    }
                    catch
                    {
                    }
                }

                return docunetWebViewService;
            }
        }

        public void Report(IProgressResponse response, DownloadBytesProgress progress)
        {
            // With no service resolved, progress reports are dropped entirely.
            if (DocunetWebViewService != null)
            {
                if (DocunetWebViewService.IsInstallsActive || DocunetWebViewService.IsUpdatesActive)
                {
                    response.BytesReceived = progress.BytesReceived;
                    // Converts bytes to kilobytes here and to megabytes in the throttled branch.
                    // For example, 5,000,000 bytes becomes about 4882 KB, then about 4.77, which
                    // is rounded up to 5 MB.
                    decimal downloadMB = response.BytesReceived / 1024;
                    response.TotalBytes = progress.TotalBytes;
                    decimal totalMB = response.TotalBytes / 1024;
                    string downloadText = response.DownloadProgressText;

                    // Flags are tested in priority order, so a progress marked both cancelled and
                    // finished shows Cancelling; only the first matching branch updates the
                    // response.
                    if (progress.IsClear)
                    {
                        downloadText = string.Empty;
                        response.DownloadComplete = false;
                        response.DownloadPercent = 0.0f;
                        response.ShowProgressBar = false;
                        response.Waiting = false;
                    }
                    else if (progress.IsCancelled)
                    {
                        downloadText = "Cancelling";
                        response.DownloadComplete = false;
                        response.DownloadPercent = 0.0f;
                        response.ShowProgressBar = false;
                        response.Waiting = false;
                    }
                    else if (progress.IsError)
                    {
                        // An error forces the percent to full while hiding the bar, and keeps the
                        // completion flag from the progress.
                        downloadText = "Error";
                        response.DownloadComplete = progress.IsFinished;
                        response.DownloadPercent = 1.0f;
                        response.ShowProgressBar = false;
                        response.Waiting = false;
                    }
                    else if (progress.IsDelete)
                    {
                        downloadText = "Deleting";
                        response.DownloadComplete = progress.IsFinished;
                        response.DownloadPercent = progress.PercentComplete;
                        response.ShowProgressBar = true;
                        response.Waiting = false;
                    }
                    else if (progress.IsStarting)
                    {
                        downloadText = "Starting";
                        response.DownloadComplete = progress.IsFinished;
                        response.DownloadPercent = progress.PercentComplete;
                        response.ShowProgressBar = true;
                        response.Waiting = true;
                    }
                    else if (progress.IsFinished)
                    {
                        downloadText = "Installing";
                        response.DownloadComplete = progress.IsFinished;
                        response.DownloadPercent = 1.0f;
                        response.ShowProgressBar = true;
                        response.Waiting = true;
                    }
                    else if (DateTime.Now > response.LastTimeDownloadTextChanged.AddMilliseconds(16.0))
                    {
                        int downloadMBint = (int)Math.Ceiling(downloadMB / 1024);
                        int totalMBint = (int)Math.Ceiling(totalMB / 1024);
                        string downloadTextExtra = string.Empty;


                        // Phones get the bare "5MB/12MB" form; other idioms prefix it with
                        // "Downloading ".
                        if (Device.Idiom != Xamarin.Forms.TargetIdiom.Phone)
                        {
                            downloadTextExtra = "Downloading ";
                        }

                        downloadText = string.Format("{0}{1}MB/{2}MB", downloadTextExtra, downloadMBint, totalMBint);
                        response.LastTimeDownloadTextChanged = DateTime.Now;

                        response.DownloadComplete = progress.IsFinished;
                        response.DownloadPercent = progress.PercentComplete;
                        response.ShowProgressBar = true;
                        response.Waiting = false;
                    }

                    // When update reporting is off, the bytes, percent and flags still change, but
                    // the displayed text stays as it was.
                    if (DocunetWebViewService.EnableUpdatesReporting)
                    {
                        response.DownloadProgressText = downloadText;
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when the response should be excluded. A non-empty search excludes titles
        /// that do not contain it, ignoring case, so "oper" keeps "Flight Operations". A null title
        /// is never excluded by the search, and the BRANDING code is excluded whatever the search.
        /// </summary>
        public bool ViolatesFilter(IDocumentResponse response, string search)
        {
            bool filterResult = false;

            if (search != null && !search.Equals(string.Empty))
            {
                if (response.Title != null && !response.Title.ToLower().Contains(search.ToLower()))
                {
                    filterResult = true;
                }
            }

            if (response.Code == "BRANDING")
            {
                filterResult = true;
            }

            return filterResult;
        }
    }
}
