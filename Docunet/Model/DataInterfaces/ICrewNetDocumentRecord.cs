/*
 * Declares the stored fields of an installed CrewNet notice. CrewNetDocument implements it, and
 * its Code follows the numeric id.
 */
using System;

namespace Docunet.Model.DataInterfaces
{
    /// <summary>
    /// The stored fields of a CrewNet notice (CrewNetDocument, CrewNetDocumentV2).
    /// </summary>
    public interface ICrewNetDocumentRecord
    {
        /// <summary>
        /// Id and id differ only by case: Id is the string record key that equality uses, while id
        /// is the notice's number.
        /// </summary>
        string Id { get; set; }
        int id { get; set; }
        string dateRead { get; set; }
        bool noticeSynced { get; set; }
        string Owner { get; set; }
        string RevisionId { get; set; }
        string NextAction { get; set; }
        ICrewNetDocumentResponseRecord Contents { get; set; }
        DateTimeOffset Created { get; set; }
        DateTimeOffset LastDownloaded { get; set; }
        DateTimeOffset LastInstalled { get; set; }
        byte[] Checksum { get; set; }
        bool Changed { get; set; }
        bool Favourite { get; set; }
        string Locale { get; set; }
        bool HasUpdate { get; set; }
        string UnreadCount { get; set; }
        bool IsExpanded { get; set; }
        bool IsCrewnet { get; set; }
    }
}
