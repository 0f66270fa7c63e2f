using Newtonsoft.Json;

namespace Docunet.Model.Documents
{
    /// <summary>
    /// An audience of a manual: a row of manual.sqlite filter_list.
    /// </summary>
    [JsonObject("filter_list")]
    public class FilterList
    {
        [JsonProperty("key")] public string Key { get; set; }
        [JsonProperty("text")] public string Text { get; set; }
    }
}
