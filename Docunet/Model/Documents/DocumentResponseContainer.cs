/*
 * Deserialization target for a server reply: the commands array fills Documents and serverMessage
 * fills ServerMessage, and either stays null when absent.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Docunet.Model.AppData.Documents;

namespace Docunet.Model.Documents
{
    [JsonObject]
    public class DocumentResponseContainer
    {
        [JsonProperty("commands")]
        public IList<DocumentResponse> Documents { get; set; }

        [JsonProperty("serverMessage")]
        public string ServerMessage { get; set; }
    }
}
