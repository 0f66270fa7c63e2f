/*
 * JSON payload holding an anchor name, from the capitalised "Anchor" key.
 */
using Newtonsoft.Json;

namespace Docunet.Model
{
    [JsonObject]
    public class OnScroll
    {
        [JsonProperty("Anchor")]
        public string Anchor { get; set; }
    }
}
