using Docunet.Model.DataInterfaces;
using Docunet.Model.Documents;
using Realms;

namespace Docunet.Model.RealmData
{
    #pragma warning disable CS1591

    /// <summary>
    /// A stored tab position. The document links are what the migration sets; the app reads the
    /// document ids.
    /// </summary>
    public class TabHistoryV2 : RealmObject, ITabHistoryRecord
    {
        [PrimaryKey] public string Id { get; set; }
        public string Owner { get; set; }
        public string Filename { get; set; }
        public string Anchor { get; set; }
        public long PageCount { get; set; }
        public long PageIndex { get; set; }
        public string State { get; set; }
        public string DocumentId { get; set; }
        public HDocumentV2 HDocument { get; set; }
        public string HDocumentId { get; set; }
        public CrewNetDocumentV2 CrewNetDocument { get; set; }
        public string CrewNetDocumentId { get; set; }
        public string SearchPhrase { get; set; }
        public bool ExactPhrase { get; set; }

        /// <summary>
        /// A stored row holds no app document; it resolves once read back as a TabHistory.
        /// </summary>
        IDocument ITabHistoryRecord.GetDocument() => null;
    }
}
