/*
 * Defines the data shape of a document import response read with Newtonsoft.Json, where each
 * JsonProperty maps a snake_case key to a property. Several property names differ from their keys:
 * Designator reads operator_code, and EffectiveDateString reads effective_date as plain text.
 */
using Newtonsoft.Json;

namespace Docunet.Droid.Native
{
    public class ImportDocumentRespones
    {
        [JsonProperty("mandatory")] public bool Mandatory { get; set; }

        [JsonProperty("effective_date")] public string EffectiveDateString { get; set; }

        [JsonProperty("operator_code")] public string Designator { get; set; }

        [JsonProperty("revision_id")] public string RevisionId { get; set; }

        [JsonProperty("title")] public string Title { get; set; }

        [JsonProperty("revision_text")] public string RevisionText { get; set; }

        [JsonProperty("code")] public string Code { get; set; }

        [JsonProperty("update_reason")] public string UpdateReason { get; set; }

        [JsonProperty("filter_type")] public string FilterType { get; set; }

        [JsonProperty("index_version")] public string IndexVersion { get; set; }

        [JsonProperty("future_effective_title")]
        public string FutureEffectiveTitle { get; set; }

        [JsonProperty("future_effective_display")]
        public string FutureEffectiveDisplay { get; set; }

        [JsonProperty("current_effective_title")]
        public string CurrentEffectiveTitle { get; set; }

        [JsonProperty("sort_key")] public string SortKey { get; set; }

        [JsonProperty("size_in_bytes")] public long SizeInBytes { get; set; }

        /// <summary>
        /// A missing group_name key leaves the empty-string default in place. Other absent strings
        /// stay null, and absent numbers and bools stay at zero or false. An explicit JSON null
        /// still sets null.
        /// </summary>
        [JsonProperty("group_name")] public string Group { get; set; } = "";

        [JsonProperty("locale")] public string Locale { get; set; }

        [JsonProperty("last_update")] public long LastUpdate { get; set; }
    }
}
