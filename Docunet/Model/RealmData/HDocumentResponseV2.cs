/*
 * Realm-persisted response record keyed by Id, holding raw JSON text and a link to its parent
 * group response.
 */
using Docunet.Model.DataInterfaces;
using Realms;

namespace Docunet.Model.RealmData
{
    #pragma warning disable CS1591

    public class HDocumentResponseV2 : RealmObject, IHDocumentResponseRecord
    {
        [PrimaryKey] public string Id { get; set; }
        public string JSON { get; set; }
        public string Owner { get; set; }
        public HGroupDocumentResponseV2 Parent { get; set; }
        /// <summary>
        /// The interface setter casts, so only HGroupDocumentResponseV2 or null is accepted; other
        /// implementations throw InvalidCastException.
        /// </summary>
        IHGroupDocumentResponseRecord IHDocumentResponseRecord.Parent { get => Parent; set => Parent = (HGroupDocumentResponseV2)value; }
    }
}
