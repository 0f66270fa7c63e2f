using Realms;

namespace Docunet.Model.OldRealmData
{
    /// <summary>
    /// A document response of the old schema: the server's JSON and its group.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class HDocumentResponse : RealmObject
    {
        public string JSON { get; set; }
        public string Owner { get; set; }
        public HGroupDocumentResponse Parent { get; set; }
    }
}
