/*
 * Maps a licence JSON object onto typed properties for Newtonsoft.Json deserialization: service
 * endpoints, an active flag, product name and support email.
 */
using Newtonsoft.Json;

namespace Dordetro.Core.Model.Authentication
{
    [JsonObject]
    public class LicenceResponse
    {
        [JsonProperty("endPoint")]
        public string EndPoint { get; set; }

        [JsonProperty("mobileEndPoint")]
        public string MobileEndPoint { get; set; }

        /// <summary>
        /// A JSON null for "active" is skipped, not assigned, so Active keeps its default false.
        /// </summary>
        [JsonProperty("active", NullValueHandling = NullValueHandling.Ignore)]
        public bool Active { get; set; }

        [JsonProperty("productName")]
        public string ProductName { get; set; }

        [JsonProperty("supportEmail")]
        public string SupportEmail { get; set; }
    }
}
