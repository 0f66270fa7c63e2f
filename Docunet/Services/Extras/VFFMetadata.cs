/*
 * Reads the first 32 bytes of a VFF stream as a header and derives several values from it: the
 * SQLite info bytes, a stored CRC32 and a version byte at index 4. It also computes a CRC32 over
 * the stream, so callers can compare CalculatedChecksum with PredictedChecksum.
 * InstantiateMetadata instead gives zeroed arrays of fixed sizes, which SQLiteHeader.Create fills.
 */
using System;
using System.IO;
using Dordetro.Core.Extensions;
using Dordetro.Core.Utilities.VFF;

namespace Docunet.Services.Extras
{
    public class VFFMetadata
    {
        public byte[] HeaderBytes { get; set; }

        public byte[] SQLiteBytes { get; set; }

        public byte[] CalculatedChecksum { get; set; }

        public byte[] PredictedChecksum { get; set; }

        public byte Version { get; set; }

        private VFFMetadata() { }

        public static VFFMetadata ObtainMetadata(Stream vffStream)
        {
            return new VFFMetadata().Process(vffStream);
        }

        public bool IsVersionValid => Version == 0;

        private VFFMetadata Process(Stream vffStream) 
        {
            // Rewinds the stream so the header is read from the start wherever it was left.
            vffStream.Seek(0, SeekOrigin.Begin);
            HeaderBytes = vffStream.ToByteArray(32, 0);
            SQLiteBytes = VFFUtils.ExtractSQLiteInfo(HeaderBytes);
            CalculatedChecksum = VFFUtils.CalculateCRC32(vffStream);
            PredictedChecksum = VFFUtils.GetActualCRC32(HeaderBytes);
            Version = HeaderBytes[4];

            return this;
        }

        public static VFFMetadata InstantiateMetadata()
        {
            return new VFFMetadata().Instantiate();
        }

        private VFFMetadata Instantiate()
        {
            HeaderBytes = new byte[32];
            // Holds 16 bytes: an 8-byte offset followed by an 8-byte size, the layout SQLiteHeader
            // reads and writes.
            SQLiteBytes = new byte[16];
            CalculatedChecksum = new byte[4];
            PredictedChecksum = new byte[4];
            Version = 0;

            return this;
        }
    }
}
