/*
 * Request body with manuals and library lists, each created empty so callers can add to them
 * directly and an unfilled list serializes as an empty array.
 */
using System.Collections.Generic;
using Newtonsoft.Json;


namespace Docunet.Model.Documents
{
    public class DocumentRequestContainer
    {
        [JsonProperty("manuals")]
        public List<DocumentRequest> Manuals =
            new List<DocumentRequest>();

        [JsonProperty("library")]
        public List<object> Library =
            new List<object>();
    }
}
