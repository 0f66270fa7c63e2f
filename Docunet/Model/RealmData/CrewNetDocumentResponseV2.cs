/*
 * Persists one document or notice record in a Realm database, implementing
 * ICrewNetDocumentResponseRecord. It holds listing metadata, read and effective-date details, and
 * download progress fields that are stored and updated as plain values. The class has no logic of
 * its own, so any rule linking these fields is kept by the code that writes them.
 */
using System;
using Docunet.Model.DataInterfaces;
using Realms;

namespace Docunet.Model.RealmData
{
    /// <summary>
    /// AllMembers plus the per-property Preserve attributes keep each property from being stripped
    /// by the linker, which Realm needs so that it can map every property to a stored column.
    /// </summary>
    [Realms.Preserve(AllMembers = true)]
    public class CrewNetDocumentResponseV2 : RealmObject, ICrewNetDocumentResponseRecord
    {

        /// <summary>
        /// Realm treats this string as the object's unique identity, so storing a second object
        /// with the same Id conflicts unless the write is an update.
        /// </summary>
        [PrimaryKey]
        [Preserve]
        public string Id { get; set; }
        /// <summary>
        /// Differs from Id only by case and type, and is an ordinary indexed-free column, not a
        /// key.
        /// </summary>
        [Preserve]
        public int id { get; set; }

        [Preserve]
        public string readByDate { get; set; }

        [Preserve]
        public string noticeType { get; set; }
        /// <summary>
        /// The date fields mix long and string types, so each comparison or display has to use that
        /// field's own format.
        /// </summary>
        [Preserve]
        public long expireDate { get; set; }
        [Preserve]
        public string title { get; set; }
        [Preserve]
        public long commenceDate { get; set; }

        [Preserve]
        public string dateRead { get; set; }

        [Preserve]
        public string noticeNumber { get; set; }
        [Preserve]
        public bool downloaded { get; set; }

        [Preserve]
        public bool noticeSynced { get; set; }

        [Preserve]
        public string status { get; set; }

        [Preserve]
        public string Owner { get; set; }

        [Preserve]
        public string CurrentEffectiveTitle { get; set; }

        [Preserve]
        public string EffectiveDateString { get; set; }

        [Preserve]
        public string FilterType { get; set; }

        [Preserve]
        public string FutureEffectiveDisplay { get; set; }
        [Preserve]
        public string FutureEffectiveTitle { get; set; }

        [Preserve]
        public string Group { get; set; }
        [Preserve]
        public string IndexVersion { get; set; }
        [Preserve]
        public long LastUpdate { get; set; }
        [Preserve]
        public bool Mandatory { get; set; }

        [Preserve]
        public string Designator { get; set; }
        [Preserve]
        public string RevisionText { get; set; }
        [Preserve]
        public long SizeInBytes { get; set; }

        [Preserve]
        public string SortKey { get; set; }
        [Preserve]
        public string UpdateReason { get; set; }
        [Preserve]
        public string Locale { get; set; }
        [Preserve]
        public bool Delta { get; set; }
        [Preserve]
        public bool Visible { get; set; }

        [Preserve]
        public bool NoDocumentsPresent { get; set; }
        [Preserve]
        public string Action { get; set; }
        [Preserve]
        public string ManualType { get; set; }
        [Preserve]
        public string MobilePrintingAllowed { get; set; }

        [Preserve]
        public string MobilePrintingWatermark { get; set; }

        /// <summary>
        /// These int counters are stored separately from the long SizeInBytes and DownloadPercent,
        /// and nothing here keeps them consistent.
        /// </summary>
        [Preserve]
        public int BytesReceived { get; set; }
        [Preserve]
        public int TotalBytes { get; set; }

        [Preserve]
        public bool DownloadStarted { get; set; }

        [Preserve]
        public bool DownloadComplete { get; set; }
        [Preserve]
        public float DownloadPercent { get; set; }

        [Preserve]
        public string DownloadProgressText { get; set; }
        [Preserve]
        public bool MandatoryRead { get; set; }

        /// <summary>
        /// An ordinary stored flag; setting it does not remove the object from Realm.
        /// </summary>
        [Preserve]
        public bool IsDelete { get; set; }
    }
}
