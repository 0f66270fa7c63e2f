using Newtonsoft.Json;

namespace Docunet.Model
{
    /// <summary>
    /// Payload from the web viewer: the contents anchor and page of the search hit now shown.
    /// </summary>
    [JsonObject]
    public class SearchHighlight
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("pageSequence")]
        public int PageSequence { get; set; }
    }
}
