using System;
using ICSharpCode.SharpZipLib.Checksum;

namespace Dordetro.Core.Utilities.VFF
{
    /// <summary>
    /// Standard CRC32 of a stream from its current position to its end.
    /// </summary>
    public class CRC32
    {
        public uint GetCrc32(System.IO.Stream stream)
        {
            var crc = new Crc32();
            var buffer = new byte[81920];
            int read;
            while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
            {
                crc.Update(new ArraySegment<byte>(buffer, 0, read));
            }
            return (uint)crc.Value;
        }
    }
}
