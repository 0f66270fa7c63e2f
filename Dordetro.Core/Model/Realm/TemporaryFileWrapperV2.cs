/*
 * Realm record of a temporary file or folder with an expiry, keyed by a string Id.
 */
using Realms;
using System;
using Dordetro.Core.Interfaces;

namespace Dordetro.Core.Model.Realm
{
    public class TemporaryFileWrapperV2 : RealmObject, ITemporaryFileWrapperRecord
    {
        public TemporaryFileWrapperV2()
        {
        }
        public bool IsFolder { get; set; }
        public string Name { get; set; }
        public DateTimeOffset Expiration { get; set; }

        /// <summary>
        /// Must be unique among records of this type.
        /// </summary>
        [PrimaryKey]
        public string Id { get; set; }
    }
}
