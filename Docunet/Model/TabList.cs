/*
 * JSON pairing of a tab code with its display label.
 */
using Newtonsoft.Json;

namespace Docunet.Model.Documents
{
    [JsonObject("tab_list")]
    public class TabList
    {
        [JsonProperty("tab_code")] public string Code { get; set; }
        [JsonProperty("tab_label")] public string Label { get; set; }
    }
}
