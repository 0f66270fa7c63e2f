using System;
using Docunet.Extensions;
using Docunet.Model.AppData.Documents;
using Newtonsoft.Json;

namespace Docunet.Model.Documents
{
    /// <summary>
    /// Request body reporting one held document, built from the server's response for it; property
    /// names match the JSON keys the server expects.
    /// </summary>
    public class HDocumentRequest
    {
        public HDocumentRequest(HDocumentResponse response, bool forceBrandingUpdate = false)
        {
            Code = response.Code;

            // If we're forcing a branding update (used before downloading a container) then send a blank lastUpdate.
            if (response.IsBranding() && forceBrandingUpdate) LastUpdate = "";
            else LastUpdate = response.LastUpdate.ToString();
            SortKey = response.SortKeyLong;
            // bool.ToString gives "True"/"False", so it is lowercased to send "true"/"false" as a
            // string.
            Mandatory = response.Mandatory.ToString().ToLower();

            // Branding has no revisions, and downloads are always of most recent version so we don't need these. 
            if (!response.IsBranding())
            {
                // A null hash or S3 key is replaced with a fixed non-empty string; branding leaves
                // all three fields null.
                MetadataHash = response.MetadataHash ?? "oheu";
                RevisionId = response.RevisionId;
                S3Key = response.S3Key ?? "sonteuh";
            }
        }

        [JsonProperty("code")]
        internal string Code { get; set; }

        [JsonProperty("metadataHash")]
        internal string MetadataHash { get; set; }

        [JsonProperty("revisionId")]
        internal string RevisionId { get; set; }

        [JsonProperty("lastUpdatedDate")]
        internal string LastUpdate { get; set; }

        [JsonProperty("sortKey")]
        internal long SortKey { get; set; }

        [JsonProperty("s3Key")]
        internal string S3Key { get; set; }

        [JsonProperty("mandatory")]
        internal string Mandatory { get; set; }
    }
}
