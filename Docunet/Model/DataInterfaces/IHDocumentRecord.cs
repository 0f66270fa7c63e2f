/*
 * Lists what is stored for one installed hierarchical document: its identity per owner, its server
 * response through Contents, timestamps, checksum and state flags.
 */
using System;

namespace Docunet.Model.DataInterfaces
{
    /// <summary>
    /// The stored fields of a hierarchical installed document (HDocument, HDocumentV2).
    /// </summary>
    public interface IHDocumentRecord
    {
        string Id { get; set; }
        string Owner { get; set; }
        string Type { get; set; }
        string Code { get; set; }
        string RevisionId { get; set; }
        string NextAction { get; set; }
        /// <summary>
        /// Contents leads to the stored response record, whose Parent leads up through the group
        /// records, so the document's JSON and its group chain are reached from here.
        /// </summary>
        IHDocumentResponseRecord Contents { get; set; }
        DateTimeOffset Created { get; set; }
        DateTimeOffset LastDownloaded { get; set; }
        DateTimeOffset LastInstalled { get; set; }
        byte[] Checksum { get; set; }
        bool Changed { get; set; }
        bool Favourite { get; set; }
        bool HasUpdate { get; set; }
        bool DocumentIsRead { get; set; }
    }
}
