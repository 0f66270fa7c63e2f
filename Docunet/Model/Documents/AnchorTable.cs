/*
 * A plain record, mapped to JSON with Newtonsoft.Json, that links an anchor to its parent and its
 * file name.
 */
using Newtonsoft.Json;

namespace Docunet.Model.Documents
{
    [JsonObject("anchor_table")]
    public  class AnchorTable
    {
        [JsonProperty("anchor")]
        public string Anchor { get; set; }

        [JsonProperty("parent")]
        public string Parent { get; set; }

        [JsonProperty("filename")]
        public string Filename { get; set; }
    }
}
