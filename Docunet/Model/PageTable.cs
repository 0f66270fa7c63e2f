/*
 * JSON mapping from a page sequence number to the file that holds that page.
 */
using Newtonsoft.Json;

namespace Docunet.Model.Documents
{
    [JsonObject("page_table")]
    public class PageTable
    {
        [JsonProperty("page_seq")]
        public long PageSequence { get; set; }
        [JsonProperty("filename")]
        public string FileName { get; set; }
    }
}
