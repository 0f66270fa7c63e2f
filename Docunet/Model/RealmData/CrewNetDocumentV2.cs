/*
 * Stores one document record in a Realm database and exposes it through ICrewNetDocumentRecord, so
 * callers can use the interface rather than the Realm type. Its Contents property links to a
 * stored CrewNetDocumentResponseV2 object.
 */
using System;
using Docunet.Model.DataInterfaces;
using Realms;
using Newtonsoft.Json;

namespace Docunet.Model.RealmData
{
    /// <summary>
    /// Preserve on the class and on each member stops the linker from removing these persisted
    /// properties.
    /// </summary>
    [Realms.Preserve(AllMembers = true)]
    public class CrewNetDocumentV2 : RealmObject, ICrewNetDocumentRecord
    {
        /// <summary>
        /// The string Id is the Realm primary key, so it must be unique per stored record. The int
        /// id below is a separate property.
        /// </summary>
        [PrimaryKey]
        [Preserve]
        public string Id { get; set; }

        [Preserve]
        public int id { get; set; }

        [Preserve]
        public string dateRead { get; set; }

        [Preserve]
        public bool noticeSynced { get; set; }

        [Preserve]
        public string Owner { get; set; }

        [Preserve]
        public string RevisionId { get; set; }

        [Preserve]
        public string NextAction { get; set; }

        [Preserve]
        public CrewNetDocumentResponseV2 Contents { get; set; }
        /// <summary>
        /// Setting Contents through the interface casts to CrewNetDocumentResponseV2, so passing
        /// any other implementation throws InvalidCastException. Null passes the cast and clears
        /// the link.
        /// </summary>
        ICrewNetDocumentResponseRecord ICrewNetDocumentRecord.Contents { get => Contents; set => Contents = (CrewNetDocumentResponseV2)value; }

        [Preserve]
        public DateTimeOffset Created { get; set; }

        [Preserve]
        public DateTimeOffset LastDownloaded { get; set; }

        [Preserve]
        public DateTimeOffset LastInstalled { get; set; }

        [Preserve]
        public byte[] Checksum { get; set; }

        [Preserve]
        public bool Changed { get; set; }

        [Preserve]
        public bool Favourite { get; set; }

        [Preserve]
        public string Locale { get; set; }

        [Preserve]
        public bool HasUpdate { get; set; }

        [Preserve]
        public string UnreadCount { get; set; }

        [Preserve]
        public bool IsExpanded { get; set; }

        [Preserve]
        public bool IsCrewnet { get; set; }
    }
}
