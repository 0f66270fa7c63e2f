/*
 * JSON request to display an image file; width and height stay as strings.
 */
using Newtonsoft.Json;

namespace Docunet.Model
{
    [JsonObject]
    public class ShowImage
    {
        [JsonProperty("filename")]
        public string FileName { get; set; }

        [JsonProperty("width")]
        public string Width { get; set; }

        [JsonProperty("height")]
        public string Height { get; set; }
    }
}
