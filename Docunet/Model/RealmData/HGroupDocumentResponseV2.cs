using Docunet.Model.DataInterfaces;
using Realms;

namespace Docunet.Model.RealmData
{
    #pragma warning disable CS1591

    /// <summary>
    /// A stored response group: the server's group id and JSON, linked to its parent group.
    /// </summary>
    public class HGroupDocumentResponseV2 : RealmObject, IHGroupDocumentResponseRecord
    {
        [PrimaryKey] public string Id { get; set; }
        public string Owner { get; set; }
        public HGroupDocumentResponseV2 Parent { get; set; }
        IHGroupDocumentResponseRecord IHGroupDocumentResponseRecord.Parent { get => Parent; set => Parent = (HGroupDocumentResponseV2)value; }
        public long id { get; set; }
        public string JSON { get; set; }
    }
}
