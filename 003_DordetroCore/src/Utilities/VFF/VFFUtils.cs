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
    public static class VFFUtils
    {
        public static async Task<IFile> ExtractVFFIndexAsync(IFile source, IFile dest)
        {
            return null;
        }

        /// <summary>
        /// The first 4 bytes of the stream are skipped and not checksummed. BitConverter returns
        /// the result in the device's byte order.
        /// </summary>
        public static byte[] CalculateCRC32(Stream fileStream)
        {
            fileStream.Seek(4, SeekOrigin.Begin);
            CRC32 crc32 = new CRC32();
            return BitConverter.GetBytes(crc32.GetCrc32(fileStream));
        }

        /// <summary>
        /// data must hold at least 4 bytes. The first four bytes are returned in reversed order.
        /// </summary>
        public static byte[] GetActualCRC32(byte[] data)
        {
            byte[] crcData = new byte[4];
            Buffer.BlockCopy(data, 0, crcData, 0, 4);
            Array.Reverse(crcData, 0, crcData.Length);
            return crcData;
        }

        /// <summary>
        /// data must hold at least 21 bytes, because the 16 bytes starting at offset 5 are copied.
        /// </summary>
        public static byte[] ExtractSQLiteInfo(byte[] data)
        {
            byte[] dataBytes = new byte[16];
            Buffer.BlockCopy(data, 5, dataBytes, 0, 16);
            return dataBytes;
        }

    }
}
