/*
 * Computes standard CRC-32 checksums (reflected polynomial 0xEDB88320, initial value 0xFFFFFFFF,
 * final inversion) over a byte array or a stream. A 256-entry lookup table is built once per
 * instance in the constructor.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace Dordetro.Core.Utilities.Crypto
{
    using Stream = System.IO.Stream;
    /// <summary>
    /// A simple class used to calculate the CRC32 value of a sequence of bytes
    /// </summary>
    public class DordetroCRC32
    {
        private uint[] Table;

        /// <summary>
        /// Each byte indexes the table with the low byte of the running value; for "123456789" the
        /// result is 0xCBF43926.
        /// </summary>
        public uint ComputeChecksum(byte[] bytes)
        {
            uint crc = 0xffffffff;
            for (int i = 0; i < bytes.Length; ++i)
            {
                byte index = (byte)(((crc) & 0xff) ^ bytes[i]);
                crc = (crc >> 8) ^ Table[index];
            }
            return ~crc;
        }

        public uint ComputeChecksumFromFileStream(Stream stream, long startingIndex, SeekOrigin origin)
        {
            stream.Seek(startingIndex, origin);
            uint crc = 0xffffffff;
            int currentVal;
            // Reads from the seek position until end of stream or a zero byte; that zero byte is
            // included in the checksum.
            do
            {
                currentVal = stream.ReadByte();
                if (currentVal == -1)
                {
                    break;
                }
                var currentByte = (byte)currentVal;
                byte index = (byte)(((crc) & 0xff) ^ currentByte);
                crc = (crc >> 8) ^ Table[index];
            } while (currentVal != 0x0);
            return ~crc;
        }

        public byte[] ComputeChecksumBytes(byte[] bytes)
        {
            // Byte order follows the machine's endianness, as BitConverter does.
            return BitConverter.GetBytes(ComputeChecksum(bytes));
        }

        public DordetroCRC32()
        {
            uint poly = 0xedb88320;
            Table = new uint[256];
            uint temp = 0;
            // Each entry is the index shifted eight times, XORing the polynomial when a 1 bit
            // drops out; index 128 yields 0xEDB88320.
            for (uint i = 0; i < Table.Length; ++i)
            {
                temp = i;
                for (int j = 8; j > 0; --j)
                {
                    if ((temp & 1) == 1)
                    {
                        temp = (temp >> 1) ^ poly;
                    }
                    else
                    {
                        temp >>= 1;
                    }
                }
                Table[i] = temp;
            }
        }
    }
}
