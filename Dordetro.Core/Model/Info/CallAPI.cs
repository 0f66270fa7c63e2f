/*
 * Pairs an identifier with any content for JSON; Data re-serializes Content on every read and is
 * left out of serialization.
 */
using Newtonsoft.Json;

namespace Dordetro.Core.Model.Info
{
    [JsonObject]
    public class CallAPI
    {
        [JsonProperty("identifier")]
        public string Identifier { get; set; }

        [JsonProperty("content")]
        public object Content { get; set; }

        [JsonIgnore]
        public string Data => JsonConvert.SerializeObject(Content);
    }
}
