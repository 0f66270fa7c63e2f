/*
 * Defines the read view of one server document row shared by the update and install lists: its
 * code and revision, display texts for titles, details and effective dates, its grouping and sort
 * keys, download progress, and flags for mandatory, delete and visibility. Only DownloadStarted,
 * IsDelete and NoDocumentsPresent can be set through this interface. Every other value comes from
 * the implementation. Report passes download progress in, and NotifyInstall signals an install.
 */
using System;
using Dordetro.Core.Model.Downloader;
using Xamarin.Forms;

namespace Docunet.Model.Documents
{
    /// <summary>
    /// A document as the document server describes it: the rows of the update and install lists.
    /// </summary>
    public interface IDocumentResponse
    {
        string Action { get; }
        string Code { get; }
        string CurrentEffectiveTitle { get; }
        bool Delta { get; }
        string Designator { get; }
        FormattedString DetailsLabel { get; }
        string DetailsText { get; }
        /// <summary>
        /// BytesReceived and TotalBytes are int while SizeInBytes is long, so the progress counts
        /// are limited to int's range of about 2.1 billion bytes.
        /// </summary>
        int BytesReceived { get; }
        int TotalBytes { get; }
        bool DownloadComplete { get; }
        float DownloadPercent { get; }
        string DownloadProgressText { get; }
        bool DownloadStarted { get; set; }
        DateTimeOffset EffectiveDate { get; }
        string EffectiveDateString { get; }
        string FilterType { get; }
        string FutureEffectiveDisplay { get; }
        string FutureEffectiveTitle { get; }
        string Group { get; }
        string GroupId { get; }
        string HighLevelGroup { get; }
        string IndexVersion { get; }
        bool IsDelete { get; set; }
        long LastUpdate { get; }
        int Level { get; }
        string Locale { get; }
        bool Mandatory { get; }
        bool MandatoryRead { get; }
        string ManualType { get; }
        string MobilePrintingAllowed { get; }
        string MobilePrintingWatermark { get; }
        bool NoDocumentsPresent { get; set; }
        string RevisionId { get; }
        string RevisionText { get; }
        long SizeInBytes { get; }
        string SortKey { get; }
        string Title { get; }
        string UpdateFileName { get; }
        string UpdateReason { get; }
        bool Visible { get; }

        void NotifyInstall();

        void Report(DownloadBytesProgress progress);

        /// <summary>
        /// True when the row does not match the filter text.
        /// </summary>
        bool ViolatesFilter(string search);
    }
}
