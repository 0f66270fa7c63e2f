/*
 * Stores one installed document of the old Realm schema: who owns it, its code and revision, its
 * install times, checksum and state flags, a link to its stored response (which links on to its
 * group) and its page rows.
 */
using System;
using System.Collections.Generic;
using Realms;

namespace Docunet.Model.OldRealmData
{
    /// <summary>
    /// An installed document of the old schema, with its response and its page rows.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class HDocument : RealmObject
    {
        public string Owner { get; set; }
        public string Type { get; set; }
        public string Code { get; set; }
        public string RevisionId { get; set; }
        public string NextAction { get; set; }
        public HDocumentResponse Contents { get; set; }
        public DateTimeOffset Created { get; set; }
        public DateTimeOffset LastDownloaded { get; set; }
        public DateTimeOffset LastInstalled { get; set; }
        public byte[] Checksum { get; set; }
        public bool Changed { get; set; }
        public bool Favourite { get; set; }
        public bool HasUpdate { get; set; }
        public bool DocumentIsRead { get; set; }
        /// <summary>
        /// Get-only, so the page rows are changed in place and the list is never replaced.
        /// </summary>
        public IList<Page> Pages { get; } = new List<Page>();
    }
}
