using Newtonsoft.Json;
using Prism.Mvvm;

namespace Docunet.Model.Documents
{
    /// <summary>
    /// A document tag from the server's "tags" list; Selected marks the tags the library filters
    /// on.
    /// </summary>
    public class Tag : BindableBase
    {
        private bool selected;
        private string updatedName;

        [JsonProperty("id")]
        public string ID { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// The name after a rename on the server; the plain name when there was none.
        /// </summary>
        [JsonProperty("updatedName")]
        public string UpdatedName
        {
            get => string.IsNullOrEmpty(updatedName) ? Name : updatedName;
            set => updatedName = value;
        }

        public bool Selected
        {
            get => selected;
            set => SetProperty(ref selected, value);
        }

        /// <summary>
        /// Makes bindings recolour the tag by its selection state.
        /// </summary>
        public void NotifySelectedTag() => RaisePropertyChanged(nameof(Selected));
    }
}
