using Realms;

namespace Docunet.Model.OldRealmData
{
    /// <summary>
    /// A response group of the old schema: the server's group id and JSON, linked to its parent.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class HGroupDocumentResponse : RealmObject
    {
        public long Id { get; set; }
        public string Owner { get; set; }
        public HGroupDocumentResponse Parent { get; set; }
        public string JSON { get; set; }
    }
}
