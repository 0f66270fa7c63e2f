/*
 * Realm-persisted record of one document update, keyed by Id and exposed through
 * IDocumentUpdateHistoryRecord, holding text fields plus the time of its last install.
 */
using Docunet.Model.DataInterfaces;
using Realms;

namespace Docunet.Model.RealmData
{
    #pragma warning disable CS1591

    public class DocumentUpdateHistoryV2 : RealmObject, IDocumentUpdateHistoryRecord
    {
        /// <summary>
        /// Realm treats Id as the primary key, so each stored record needs a distinct value.
        /// </summary>
        [PrimaryKey] public string Id { get; set; }
        public string Code { get; set; }
        public string UpdateReason { get; set; }
        public string Owner { get; set; }
        public string RevisionId { get; set; }
        public string Action { get; set; }
        public System.DateTimeOffset LastInstalled { get; set; }
        public string TableTitle { get; set; }
        public string TableDetail { get; set; }
    }
}
