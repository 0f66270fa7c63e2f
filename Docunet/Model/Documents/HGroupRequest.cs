/*
 * Builds the JSON request tree for a group by mirroring its response: id, name, sort key and
 * children. Each child document becomes an HDocumentRequest without a forced branding update, and
 * each subgroup recurses into another HGroupRequest.
 */
using System.Collections.Generic;
using Docunet.Model.AppData.Documents;
using Newtonsoft.Json;

namespace Docunet.Model.Documents
{
    public class HGroupRequest
    {
        public HGroupRequest(HGroupDocumentResponse response)
        {
            Id = response.id;
            Name = response.Name;
            SortKey = response.SortKeyLong;

            // The list is typed as object so that it can mix document and group requests, with
            // documents placed before subgroups.
            var children = new List<object>();
            foreach (var doc in response.Documents)
            {
                children.Add(new HDocumentRequest(doc));
            }

            foreach (var grp in response.Groups)
            {
                children.Add(new HGroupRequest(grp));
            }

            Children = children;
        }

        [JsonProperty("id")]
        internal long Id { get; set; }

        [JsonProperty("name")]
        internal string Name { get; set; }

        [JsonProperty("sortKey")]
        internal long SortKey { get; set; }

        [JsonProperty("children")]
        public List<object> Children { get; set; }
    }
}
