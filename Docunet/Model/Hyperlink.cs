/*
 * JSON payload carrying a single link target from the "href" field.
 */
using Newtonsoft.Json;

namespace Docunet.Model
{
    [JsonObject]
    public class Hyperlink
    {
        [JsonProperty("href")]
        public string Href { get; set; }
    }
}
