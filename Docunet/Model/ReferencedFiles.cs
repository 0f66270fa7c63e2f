/*
 * JSON pairing of a referenced file with the container file that holds it.
 */
using Newtonsoft.Json;

namespace Docunet.Model.Documents
{
    [JsonObject("referenced_files")]
    public class ReferencedFiles
    {
        [JsonProperty("referenced_file")]
        public string ReferencedFile { get; set; }

        [JsonProperty("container_file")]
        public string ContainerFile { get; set; }
    }

}
