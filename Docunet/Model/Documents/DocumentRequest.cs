/*
 * Builds the JSON entry for one document from a Document's code, response and contents, turning
 * every value into a string. The constructor always copies the code and last-update time. It
 * copies the remaining metadata only when the response's IsBranding check is false, so for other
 * documents those properties stay null. Newtonsoft.Json serializes these internal properties
 * because each carries a JsonProperty attribute, and writes them under the camel-case names given
 * there.
 */
using System;
using Newtonsoft.Json;
using Docunet.Extensions;
using Docunet.Model.AppData.Documents;

namespace Docunet.Model.Documents
{
    [JsonObject]
    public class DocumentRequest
    {
        /// <summary>
        /// Expects a document whose Contents and Response are non-null, since both are dereferenced
        /// before any check.
        /// </summary>
        public DocumentRequest(Document document)
        {
            Code = document.Code;
            LastUpdate = document.Contents.LastUpdate.ToString();

            if (!document.Response.IsBranding())
            {
                FutureEffectiveDisplay = document.Response.FutureEffectiveDisplay;
                UpdateReason = document.Contents.UpdateReason;
                IndexVersion = document.Contents.IndexVersion;
                RevisionId = document.Contents.RevisionId;
                CurrentEffectiveTitle = document.Contents.CurrentEffectiveTitle;
                MobilePrintingWatermark = document.Contents.MobilePrintingWatermark;
                FilterType = document.Contents.FilterType;
                FutureEffectiveTitle = document.Contents.FutureEffectiveTitle;
                EffectiveDateString = document.Contents.EffectiveDateString;
                RevisionText = document.Contents.RevisionText;
                Designator = document.Contents.Designator;
                Title = document.Contents.Title;
                Locale = document.Contents.Locale;
                // MobilePrintingAllowed may be null: the null-conditional call plus the coalesce
                // turn null into an empty string, while a value becomes its lower-cased text.
                MobilePrintingAllowed = document.Contents.MobilePrintingAllowed?.ToString().ToLower() ?? "";
                SizeInBytes = document.Contents.SizeInBytes.ToString();
                SortKey = document.Contents.SortKey;
                // Mandatory is lower-cased after ToString, so a boolean true is sent as "true"
                // rather than "True".
                Mandatory = document.Contents.Mandatory.ToString().ToLower();
                Group = document.Contents.Group;
            }
        }

        [JsonProperty("code")]
        internal string Code { get; set; }

        [JsonProperty("title")]
        internal string Title { get; set; }

        [JsonProperty("locale")]
        internal string Locale { get; set; }

        [JsonProperty("currentEffectiveTitle")]
        internal string CurrentEffectiveTitle { get; set; }

        /// <summary>
        /// Holds the effective date exactly as the string from contents; no parsing or formatting
        /// happens here.
        /// </summary>
        [JsonProperty("effectiveDate")]
        internal string EffectiveDateString { get; set; }

        [JsonProperty("filterType")]
        internal string FilterType { get; set; }

        [JsonProperty("futureEffectiveDisplay")]
        internal string FutureEffectiveDisplay { get; set; }

        [JsonProperty("futureEffectiveTitle")]
        internal string FutureEffectiveTitle { get; set; }

        [JsonProperty("mobilePrintingAllowed")]
        internal string MobilePrintingAllowed { get; set; }

        [JsonProperty("mobilePrintingWatermark")]
        internal string MobilePrintingWatermark { get; set; }

        [JsonProperty("group")]
        internal string Group { get; set; }

        [JsonProperty("indexVersion")]
        internal string IndexVersion { get; set; }

        [JsonProperty("lastUpdate")]
        internal string LastUpdate { get; set; }

        [JsonProperty("mandatory")]
        internal string Mandatory { get; set; }

        /// <summary>
        /// Designator goes out under the key operatorCode, not under its own name.
        /// </summary>
        [JsonProperty("operatorCode")]
        internal string Designator { get; set; }

        [JsonProperty("revisionId")]
        internal string RevisionId { get; set; }

        [JsonProperty("revisionText")]
        internal string RevisionText { get; set; }

        [JsonProperty("sizeInBytes")]
        internal string SizeInBytes { get; set; }

        [JsonProperty("sortKey")]
        internal string SortKey { get; set; }

		[JsonProperty("updateReason")]
		internal string UpdateReason { get; set; }
	}
}
