using Realms;

namespace Docunet.Model.OldRealmData
{
    /// <summary>
    /// The layout of one owner in the old schema, as serialised configuration JSON.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class DocunetLayout : RealmObject
    {
        public string Owner { get; set; }
        public string ConfigJson { get; set; }
    }
}
