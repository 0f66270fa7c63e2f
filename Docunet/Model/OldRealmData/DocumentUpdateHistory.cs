using System;
using Realms;

namespace Docunet.Model.OldRealmData
{
    /// <summary>
    /// One install or delete of the old schema's update history.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class DocumentUpdateHistory : RealmObject
    {
        public string Code { get; set; }
        public string UpdateReason { get; set; }
        public string Owner { get; set; }
        public string RevisionId { get; set; }
        public string Action { get; set; }
        public DateTimeOffset LastInstalled { get; set; }
        public string TableTitle { get; set; }
        public string TableDetail { get; set; }
    }
}
