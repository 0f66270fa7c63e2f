/*
 * Realm record of a temporary file or folder name with an absolute expiry time.
 */
using Realms;
using System;

namespace Dordetro.Core.Model.Realm.Old
{
    public class TemporaryFileWrapper : RealmObject
    {
        /// <summary>
        /// Parameterless constructor, which Realm needs to create instances when reading.
        /// </summary>
        public TemporaryFileWrapper()
        {            
        }

        public TemporaryFileWrapper(string name, TimeSpan expiration, bool isFolder = false)
        {
            this.Name = name;
            // Expiry is taken from local now: a one-hour span created at 10:00 stores 11:00.
            this.Expiration = DateTimeOffset.Now.Add(expiration);
            this.IsFolder = isFolder;
        }

        public bool IsFolder { get; set; }
        public string Name { get; set; }
        public DateTimeOffset Expiration { get; set; }
    }
}
