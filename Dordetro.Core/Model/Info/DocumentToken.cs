/*
 * Deserialization shape for a document reference: code, revision id and info, title, numeric user
 * id, a date-time held as a string, and an S3 key.
 */
using System;
using Newtonsoft.Json;

namespace Dordetro.Core.Model.Info
{
    public class DocumentToken
    {
        [JsonProperty(PropertyName = "code")]
        public string Code { get; set; }

        [JsonProperty(PropertyName = "revisionId")]
        public string RevisionID { get; set; }

        [JsonProperty(PropertyName = "title")]
        public string Title { get; set; }

        [JsonProperty(PropertyName = "revisionInfo")]
        public string RevisionInfo { get; set; }

        /// <summary>
        /// Declared as int, so a non-numeric "userId" value makes deserialization fail.
        /// </summary>
        [JsonProperty(PropertyName = "userId")]
        public int UserID { get; set; }

        [JsonProperty(PropertyName = "dateTime")]
        public string DateTime { get; set; }

        [JsonProperty(PropertyName = "s3Key")]
        public string S3Key { get; set; }
    }
}
