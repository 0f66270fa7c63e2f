/*
 * Lists the writable download progress fields of one item: byte counts, completion, percent,
 * progress bar and waiting flags, and the progress text with the time it last changed.
 */
using System;

namespace Docunet.Model.Documents
{
    /// <summary>
    /// The download progress fields that DocumentResponseDelegate fills in.
    /// </summary>
    public interface IProgressResponse
    {
        int BytesReceived { get; set; }
        int TotalBytes { get; set; }
        bool DownloadComplete { get; set; }
        float DownloadPercent { get; set; }
        bool ShowProgressBar { get; set; }
        bool Waiting { get; set; }
        string DownloadProgressText { get; set; }
        DateTime LastTimeDownloadTextChanged { get; set; }
    }
}
