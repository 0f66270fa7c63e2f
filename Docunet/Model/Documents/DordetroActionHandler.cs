/*
 * Maps an action message to and from JSON through Newtonsoft, using the lowercase keys in the
 * attributes. It carries event, link, type, a nested JSON object, annotation and id, plus title,
 * message, ok and cancel text. The first six are written out even when null, while the last four
 * follow the serializer's defaults and may be absent.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Docunet.Model.Documents
{
    public class DordetroActionHandler
    {
        [JsonProperty("event", NullValueHandling = NullValueHandling.Include)]
        public string Event { get; set; }

        [JsonProperty("link", NullValueHandling = NullValueHandling.Include)]
        public string Link { get; set; }

        [JsonProperty("type", NullValueHandling = NullValueHandling.Include)]
        public string Type { get; set; }

        /// <summary>
        /// Kept as a JObject, so the payload stays unparsed; a non-object JSON value here fails to
        /// bind.
        /// </summary>
        [JsonProperty("json", NullValueHandling = NullValueHandling.Include)]
        public JObject Json { get; set; }

        [JsonProperty("annotation", NullValueHandling = NullValueHandling.Include)]
        public string Annotation { get; set; }

        [JsonProperty("id", NullValueHandling = NullValueHandling.Include)]
        public string Id { get; set; }

        [JsonProperty("title", Required = Required.Default)]
        public string Title { get; set; }

        [JsonProperty("message", Required = Required.Default)]
        public string Message { get; set; }

        [JsonProperty("ok", Required = Required.Default)]
        public string Okay { get; set; }

        [JsonProperty("cancel", Required = Required.Default)]
        public string Cancel { get; set; }
    }
}
