/*
 * Reads a whole storage file into a byte array by copying its read stream into a memory buffer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using PCLStorage;

namespace Dordetro.Core.Utilities.Stream
{
    public static class StreamUtils
    {
        public static async Task<byte[]> GetBytesFromFileAsync(IFile file)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                // The file stream is closed as soon as the copy ends, before the array is taken
                // from the buffer.
                using (var stream = await file.OpenAsync(PCLStorage.FileAccess.Read))
                    stream.CopyTo(ms);
                return ms.ToArray();
            }
        }
    }
}
