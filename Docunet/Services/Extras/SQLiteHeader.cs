/*
 * Converts between a 16-byte SQLite info block and two 64-bit numbers, an offset and then a size,
 * each stored big-endian with the most significant byte first. ObtainHeader decodes the
 * SQLiteBytes of a VFFMetadata, and CreateMetadata encodes both numbers into a freshly
 * instantiated one. Both directions move through the bytes with the Ptr cursor.
 */
namespace Docunet.Services.Extras
{
    public class SQLiteHeader
    {
        /// <summary>
        /// Cursor into SQLiteBytes, starting at 0 on a new instance and reaching 16 after either
        /// pass.
        /// </summary>
        public int Ptr { get; set; }
        public long Offset { get; set; }
        public long Size { get; set; }

        private SQLiteHeader() { }

        public static SQLiteHeader ObtainHeader(VFFMetadata metadata)
        {
            return new SQLiteHeader().Process(metadata);
        }

        public SQLiteHeader Process(VFFMetadata metadata)
        {
            for (var i = 7; i >= 0; i--)
            {
                var c = (int)metadata.SQLiteBytes[Ptr++];
                // Example: if the eight bytes end in 01 02 and the rest are zero, the 01 is
                // shifted by 8 and the result is 0x0102 = 258.
                Offset |= ((long)c & 0xFF) << (8 * i);
            }
            for (var i = 7; i >= 0; i--)
            {
                var c = (int)metadata.SQLiteBytes[Ptr++];
                Size |= ((long)c & 0xFF) << (8 * i);
            }

            return this;
        }

        public static VFFMetadata CreateMetadata(long offSetToIndex, long uncompressedIndexLength)
        {
            return new SQLiteHeader() { Offset = offSetToIndex, Size = uncompressedIndexLength }.Create();
        }

        public VFFMetadata Create()
        {   
            var metadata = VFFMetadata.InstantiateMetadata();
            for (var i = 7; i >= 0; i--)
            {
                // Shifting right and masking takes one byte at a time, most significant byte
                // first, which mirrors the decoding in Process.
                metadata.SQLiteBytes[Ptr++] = (byte)((Offset >> (8 * i)) & 0xFF);
            }
            for (var i = 7; i >= 0; i--)
            {
                metadata.SQLiteBytes[Ptr++] = (byte)((Size >> (8 * i)) & 0xFF);
            }

            return metadata;
        }
    }
}
