/*
 * Realm-persisted document record keyed by Id, linking to its response contents and carrying
 * timestamps, a checksum and status flags; the interface view of Contents reads and writes the
 * same Realm link.
 */
using System;
using Docunet.Model.DataInterfaces;
using Realms;

namespace Docunet.Model.RealmData
{
    #pragma warning disable CS1591

    public class HDocumentV2 : RealmObject, IHDocumentRecord
    {
        [PrimaryKey] public string Id { get; set; }
        public string Owner { get; set; }
        public string Type { get; set; }
        public string Code { get; set; }
        public string RevisionId { get; set; }
        public string NextAction { get; set; }
        public HDocumentResponseV2 Contents { get;set; }
        /// <summary>
        /// Setting Contents through IHDocumentRecord casts the value, so only HDocumentResponseV2
        /// or null is accepted and any other implementation throws InvalidCastException.
        /// </summary>
        IHDocumentResponseRecord IHDocumentRecord.Contents { get => Contents; set => Contents = (HDocumentResponseV2)value; }
        public DateTimeOffset Created { get; set; }
        public DateTimeOffset LastDownloaded { get; set; }
        public DateTimeOffset LastInstalled { get; set; }
        public byte[] Checksum { get; set; }
        public bool Changed { get; set; }
        public bool Favourite { get; set; }
        public bool HasUpdate { get; set; }
        public bool DocumentIsRead { get; set; }
    }
}
