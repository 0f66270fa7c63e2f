/*
 * JSON payload naming a page number to load, from "page".
 */
using Newtonsoft.Json;

namespace Docunet.Model
{
    [JsonObject]
    public class LoadHTML
    {
        [JsonProperty("page")]
        public long Page { get; set; }
    }
}
