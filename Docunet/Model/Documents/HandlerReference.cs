using Newtonsoft.Json;

namespace Docunet.Model.Documents
{
    /// <summary>
    /// A link the user followed in the web viewer (DetailPageViewModel.HandleReference): a page of
    /// the same document (Page, with the anchor in Id) or another document (Code, optional
    /// PreferredRevisionId, anchor in Id).
    /// </summary>
    public class HandlerReference
    {
        public string Id { get; set; }

        public string Code { get; set; }

        public string PreferredRevisionId { get; set; }

        public string Library { get; set; }

        public string Page { get; set; }

        public bool IsRightClick { get; set; }

        [JsonIgnore]
        public bool IsExternalReference => !string.IsNullOrEmpty(Code);

        [JsonIgnore]
        public bool IsInternalReference => !IsExternalReference && !string.IsNullOrEmpty(Page);
    }
}
