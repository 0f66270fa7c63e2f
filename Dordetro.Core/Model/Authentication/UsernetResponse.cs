/*
 * Deserialization target for a JSON response that nests a LicenceResponse beside device status,
 * designator, name, registration basis and full name strings.
 */
using Newtonsoft.Json;

namespace Dordetro.Core.Model.Authentication
{
    [JsonObject]
    public class UsernetResponse
    {
        /// <summary>
        /// Stays null when the JSON has no "licenceResponse" key, so check it before reading the
        /// endpoints.
        /// </summary>
        [JsonProperty("licenceResponse")]
        public LicenceResponse LicenceResponse { get; set; }

        [JsonProperty("deviceStatus")]
        public string DeviceStatus { get; set; }

        [JsonProperty("designator")]
        public string Designator { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("registrationBasis")]
        public string RegistrationBasis { get; set; }

        [JsonProperty("fullname")]
        public string Fullname { get; set; }
    }
}
