/*
 * Realm-persisted layout record keyed by Id, holding an owner and its configuration as one JSON
 * string.
 */
using Docunet.Model.DataInterfaces;
using Realms;

namespace Docunet.Model.RealmData
{
    #pragma warning disable CS1591

    public class DocunetLayoutV2 : RealmObject, IDocunetLayoutRecord
    {
        [PrimaryKey] public string Id { get; set; }
        public string Owner { get; set; }
        public string ConfigJson { get; set; }

    }
}
