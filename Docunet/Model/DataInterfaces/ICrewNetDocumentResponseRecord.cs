/*
 * Declares the stored fields of a CrewNet notice as the server describes it. The record also keeps
 * the download progress fields, so they live next to the server data.
 */
namespace Docunet.Model.DataInterfaces
{
    /// <summary>
    /// The stored fields of a CrewNet notice as the server describes it (CrewNetDocumentResponse,
    /// CrewNetDocumentResponseV2).
    /// </summary>
    public interface ICrewNetDocumentResponseRecord
    {
        /// <summary>
        /// Id is the string record key; id is the numeric notice id from which Code and the PDF
        /// file name are built.
        /// </summary>
        string Id { get; set; }
        int id { get; set; }
        string readByDate { get; set; }
        string noticeType { get; set; }
        long expireDate { get; set; }
        string title { get; set; }
        /// <summary>
        /// A Unix time in milliseconds, as EffectiveDate converts it.
        /// </summary>
        long commenceDate { get; set; }
        string dateRead { get; set; }
        string noticeNumber { get; set; }
        bool downloaded { get; set; }
        bool noticeSynced { get; set; }
        string status { get; set; }
        string Owner { get; set; }
        string CurrentEffectiveTitle { get; set; }
        string EffectiveDateString { get; set; }
        string FilterType { get; set; }
        string FutureEffectiveDisplay { get; set; }
        string FutureEffectiveTitle { get; set; }
        string Group { get; set; }
        string IndexVersion { get; set; }
        long LastUpdate { get; set; }
        bool Mandatory { get; set; }
        string Designator { get; set; }
        string RevisionText { get; set; }
        long SizeInBytes { get; set; }
        /// <summary>
        /// A string, unlike the numeric sort keys of group responses; notices use "9999" by
        /// default.
        /// </summary>
        string SortKey { get; set; }
        string UpdateReason { get; set; }
        string Locale { get; set; }
        bool Delta { get; set; }
        bool Visible { get; set; }
        bool NoDocumentsPresent { get; set; }
        string Action { get; set; }
        string ManualType { get; set; }
        string MobilePrintingAllowed { get; set; }
        string MobilePrintingWatermark { get; set; }
        /// <summary>
        /// BytesReceived through DownloadProgressText hold the progress of a download; of these
        /// only DownloadStarted raises a change event in CrewNetDocumentResponse.
        /// </summary>
        int BytesReceived { get; set; }
        int TotalBytes { get; set; }
        bool DownloadStarted { get; set; }
        bool DownloadComplete { get; set; }
        float DownloadPercent { get; set; }
        string DownloadProgressText { get; set; }
        bool MandatoryRead { get; set; }
        bool IsDelete { get; set; }
    }
}
