/*
 * Declares the stored fields of a flat installed document, which Document implements with
 * notifying setters.
 */
using System;

namespace Docunet.Model.DataInterfaces
{
    /// <summary>
    /// The stored fields of a flat installed document (Document, DocumentV2).
    /// </summary>
    public interface IDocumentRecord
    {
        string Id { get; set; }
        string Owner { get; set; }
        string Code { get; set; }
        string RevisionId { get; set; }
        /// <summary>
        /// Typed as a record; Document.Response casts it to IDocumentResponse and gets null when
        /// that fails.
        /// </summary>
        IDocumentResponseRecord Contents { get; set; }
        DateTimeOffset Created { get; set; }
        DateTimeOffset LastDownloaded { get; set; }
        DateTimeOffset LastInstalled { get; set; }
        byte[] Checksum { get; set; }
        bool Changed { get; set; }
        bool Favourite { get; set; }
        bool HasUpdate { get; set; }
        string NextAction { get; set; }
    }
}
