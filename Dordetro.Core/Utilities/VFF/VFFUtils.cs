/*
 * Reads parts of a VFF container. ExtractVFFIndexAsync copies an embedded SQLite index into
 * another file, using an offset and size read from a 32-byte header. The CRC helpers compute a
 * checksum over a stream past its first four bytes, and read four stored checksum bytes in
 * reversed order.
 */
using PCLStorage;
using System;
using System.IO;
using System.Threading.Tasks;
using Dordetro.Core.Services.Interfaces;
using ICSharpCode.SharpZipLib.Zip;
using Prism;
using Xamarin.Forms;
using Prism.Ioc;

namespace Dordetro.Core.Utilities.VFF
{
    using Stream = System.IO.Stream;
    public static class VFFUtils
    {
        /// <summary>
        /// Copies the index SQLite that the VFF embeds, located by the big-endian offset and size in its header, into dest.
        /// </summary>
        public static async Task<IFile> ExtractVFFIndexAsync(IFile source, IFile dest)
        {
            using (var input = await source.OpenAsync(PCLStorage.FileAccess.Read))
            using (var output = await dest.OpenAsync(PCLStorage.FileAccess.ReadAndWrite))
            {
                // ExtractSQLiteInfo reads header bytes 5 through 20, so the header must be at
                // least 21 bytes long.
                var header = new byte[32];
                input.Read(header, 0, header.Length);
                var info = ExtractSQLiteInfo(header);
                long offset = 0, size = 0;
                // Header bytes 5–12 hold the offset and bytes 13–20 hold the size, each read
                // big-endian. For example, offset bytes 00 00 00 00 00 00 01 00 give 256.
                for (var i = 0; i < 8; i++)
                {
                    offset = (offset << 8) | info[i];
                    size = (size << 8) | info[i + 8];
                }
                input.Seek(offset, SeekOrigin.Begin);
                // Truncating first keeps leftover bytes of a longer, older dest file from trailing
                // the copy.
                output.SetLength(0);
                var buffer = new byte[81920];
                int read;
                // Each pass reads at most the bytes still owed and stops early if the source ends
                // first. A size larger than the file therefore copies only what exists.
                while (size > 0 && (read = input.Read(buffer, 0, (int)Math.Min(buffer.Length, size))) > 0)
                {
                    output.Write(buffer, 0, read);
                    size -= read;
                }
            }
            return dest;
        }

        public static byte[] CalculateCRC32(Stream fileStream)
        {
            // Skips the first four bytes, so the checksum covers everything after them.
            fileStream.Seek(4, SeekOrigin.Begin);
            CRC32 crc32 = new CRC32();
            // BitConverter writes the result in the machine's byte order, little-endian on common
            // platforms.
            return BitConverter.GetBytes(crc32.GetCrc32(fileStream));
        }

        public static byte[] GetActualCRC32(byte[] data)
        {
            byte[] crcData = new byte[4];
            Buffer.BlockCopy(data, 0, crcData, 0, 4);
            // Reverses the four stored bytes so a big-endian stored value matches BitConverter's
            // little-endian output.
            Array.Reverse(crcData, 0, crcData.Length);
            return crcData;
        }

        public static byte[] ExtractSQLiteInfo(byte[] data)
        {
            byte[] dataBytes = new byte[16];
            Buffer.BlockCopy(data, 5, dataBytes, 0, 16);
            return dataBytes;
        }

    }
}
