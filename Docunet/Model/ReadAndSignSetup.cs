/*
 * JSON fields identifying a document revision, its storage key and a time value, mapped as public
 * fields rather than properties.
 */
using Newtonsoft.Json;

namespace Docunet.Model
{
    public class ReadAndSignSetup
    {
        [JsonProperty("code")]
        public string Code;

        [JsonProperty("revisionId")]
        public string RevisionID;

        [JsonProperty("s3Key")]
        public string S3Key;

        [JsonProperty("dateTime")]
        public string DateTime;
    }
}
