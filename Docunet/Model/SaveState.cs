/*
 * JSON record of the top visible page, by its name and by its number.
 */
using Newtonsoft.Json;

namespace Docunet.Model
{
    [JsonObject]
    public class SaveState
    {
        [JsonProperty("topPage")]
        public string TopPage { get; set; }

        [JsonProperty("topPageNum")]
        public int TopPageNumber { get; set; }
    }
}
