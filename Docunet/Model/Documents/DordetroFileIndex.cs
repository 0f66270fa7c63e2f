/*
 * Locates one file inside an archive from snake_case JSON keys: its name, the archive file, a byte
 * offset and the compressed and uncompressed lengths.
 */
using Newtonsoft.Json;
using Dordetro.Core.Utilities.General;

namespace Docunet.Model.Documents
{
    [JsonObject]
    public class DordetroFileIndex
    {
        [JsonProperty("vff_filename")]
        public string VFFFileName { get; set; }
        [JsonProperty("vff_archive_file")]
        public string VFFArchiveFile { get; set; }
        [JsonProperty("vff_offset")]
        public long VFFOffset { get; set; }
        [JsonProperty("vff_compressed_length")]
        public int VFFCompressedLength { get; set; }
        [JsonProperty("vff_uncompressed_length")]
        public int VFFUncompressedLength { get; set; }

        /// <summary>
        /// Not serialized. Returns the part after the last StringUtils.Separator, or the whole name
        /// when none occurs; a null VFFFileName throws.
        /// </summary>
        [JsonIgnore]
        public string VFFFileNameWithoutFolder
        {
            get
            {
                if (VFFFileName.IndexOf(StringUtils.Separator) == -1)
                {
                    return VFFFileName;
                }
                else
                {
                    var split = VFFFileName.Split(StringUtils.Separator);
                    return split[split.Length - 1];
                }
            }
        }
    }
}
