/*
 * JSON payload naming a file to open, from the "filename" field.
 */
using Newtonsoft.Json;

namespace Docunet.Model
{
    [JsonObject]
    public class OpenWith
    {
        [JsonProperty("filename")]
        public string FileName { get; set; }
    }
}
