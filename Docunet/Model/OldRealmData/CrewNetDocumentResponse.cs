/*
 * Stores one CrewNet notice as a Realm object of the old schema. It keeps the server's notice
 * fields under lower-case names (id, number, type, title, dates, read state), the owner, and the
 * same document-row and download-progress fields that the update and install lists use.
 * Preserve(AllMembers = true) keeps the linker from stripping any property, because Realm reaches
 * the properties by reflection.
 */
using Realms;

namespace Docunet.Model.OldRealmData
{
    /// <summary>
    /// A CrewNet notice of the old schema as the server described it.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class CrewNetDocumentResponse : RealmObject
    {
        public int id { get; set; }
        public string readByDate { get; set; }
        public string noticeType { get; set; }
        /// <summary>
        /// The expiry and commencement dates are stored as long numbers, while readByDate and
        /// dateRead are stored as text.
        /// </summary>
        public long expireDate { get; set; }
        public string title { get; set; }
        public long commenceDate { get; set; }
        public string dateRead { get; set; }
        public string noticeNumber { get; set; }
        public bool downloaded { get; set; }
        public bool noticeSynced { get; set; }
        public string status { get; set; }
        /// <summary>
        /// Owner ties the notice to one user, as it does in the old schema's update history and
        /// layout records.
        /// </summary>
        public string Owner { get; set; }
        public string CurrentEffectiveTitle { get; set; }
        public string EffectiveDateString { get; set; }
        public string FilterType { get; set; }
        public string FutureEffectiveDisplay { get; set; }
        public string FutureEffectiveTitle { get; set; }
        public string Group { get; set; }
        public string IndexVersion { get; set; }
        public long LastUpdate { get; set; }
        public bool Mandatory { get; set; }
        public string Designator { get; set; }
        public string RevisionText { get; set; }
        public long SizeInBytes { get; set; }
        public string SortKey { get; set; }
        public string UpdateReason { get; set; }
        public string Locale { get; set; }
        public bool Delta { get; set; }
        public bool Visible { get; set; }
        public bool NoDocumentsPresent { get; set; }
        public string Action { get; set; }
        public string ManualType { get; set; }
        public string MobilePrintingAllowed { get; set; }
        public string MobilePrintingWatermark { get; set; }
        /// <summary>
        /// The download progress of the notice is stored as plain properties, from the byte counts
        /// through the progress text.
        /// </summary>
        public int BytesReceived { get; set; }
        public int TotalBytes { get; set; }
        public bool DownloadStarted { get; set; }
        public bool DownloadComplete { get; set; }
        public float DownloadPercent { get; set; }
        public string DownloadProgressText { get; set; }
        public bool MandatoryRead { get; set; }
        public bool IsDelete { get; set; }
    }
}
