using System;

namespace Dordetro.Core.Interfaces
{
    /// <summary>
    /// The stored fields of a temporary file entry, shared by the plain record and its Realm class.
    /// </summary>
    public interface ITemporaryFileWrapperRecord
    {
        string Id { get; set; }
        bool IsFolder { get; set; }
        string Name { get; set; }
        DateTimeOffset Expiration { get; set; }
    }
}
