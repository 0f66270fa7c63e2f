/*
 * Represents one table-of-contents section parsed from JSON and shown as a group item. It tracks
 * whether its anchor matches the current reading position and scales its text with the layout
 * setting. The constructor resolves the layout service at once, so every section subscribes to the
 * text-size and night-mode events when it is created. A night-mode change re-raises Active so the
 * section's bindings refresh.
 */
using Docunet.Services;
using Newtonsoft.Json;
using Prism.Mvvm;
using Realms;
using Dordetro.Core.Model.ListView;

namespace Docunet.Model.Documents
{
    [JsonObject("toc_section")]
    public class TableContentSection : BindableBase, IGroupItem
    {
        private ILayoutService layoutService;
        private double textScaleFactor = -1;

        [JsonProperty("anchor")] public string Anchor { get; set; } = string.Empty;
        [JsonProperty("parent")] public string Parent { get; set; } = string.Empty;
        [JsonProperty("title")] public string Title { get; set; } = string.Empty;
        [JsonProperty("filename")] public string FileName { get; set; } = string.Empty;
        /// <summary>
        /// Defaults to -1 when the JSON omits sort_key.
        /// </summary>
        [JsonProperty("sort_key")] public long SortKey { get; set; } = -1;

        /// <summary>
        /// Reading LayoutService here attaches the event handlers at construction. This resolution
        /// does not reset a missing configuration.
        /// </summary>
        public TableContentSection() {
            _ = LayoutService;
        }

        [JsonIgnore] public string Owner { get; set; }
        [JsonIgnore] public string ParentTitle { get; set; }

        [JsonProperty("has_children")]
        public bool HasChildren { get; set; }

        [Ignored] public string TableTitle => Title;
        [Ignored] public string TableDetail => string.Empty;
        [Ignored] public string dateRead => string.Empty;
        [Ignored] public string UnreadCount => string.Empty;
        [Ignored] public string TableGroup => Parent;
        [Ignored] public bool Favourite {
            get { return false; }
            set { /* empty */ }
        }
        /// <summary>
        /// Plain auto-property that raises no change when set; NotifyAnchor and the night-mode
        /// handler raise it explicitly.
        /// </summary>
        [Ignored] public bool Active { get; set; }

        [Ignored] public bool CanGoBack => true;
        [Ignored] public string DocumentCode { get; set; }
        [Ignored] public string DocumentRevision { get; set; }

        public double TextScaleFactor {
            get
            {
                if (textScaleFactor == -1)
            {
                textScaleFactor = LayoutService.DocunetConfiguration.TextSize;
            }

                return textScaleFactor;
            }
            set => SetProperty(ref textScaleFactor, value);
        }

        private ILayoutService LayoutService {
            get {
                if (layoutService == null) {
                    layoutService = (ILayoutService)Prism.PrismApplicationBase.Current.Container.Resolve(typeof(ILayoutService));
                    layoutService.OnTextSizeChanged += LayoutService_OnTextSizeChanged;
                    layoutService.OnNightModeEnabled += LayoutService_OnNightModeEnabled;
				}

                return layoutService;
            }
        }

		/// <summary>
		/// Sets Active when Anchor equals currentAnchor, using ordinal, case-sensitive string
		/// equality, then always raises Active and returns it. With a null Anchor, Active keeps its
		/// previous value.
		/// </summary>
		public bool NotifyAnchor(string currentAnchor)
		{
			if (Anchor != null)
			{
                Active = Anchor.Equals(currentAnchor);
			}

			RaisePropertyChanged(nameof(Active));
            return Active;
		}

        /// <summary>
        /// Sets the scale directly, without going through the service event.
        /// </summary>
        public void NotifyScaleFactor(double factor)
        {
            TextScaleFactor = factor;
        }

        private void LayoutService_OnNightModeEnabled(object sender, bool e) { RaisePropertyChanged(nameof(Active)); }

        private void LayoutService_OnTextSizeChanged(object sender, double e) {
            TextScaleFactor = e;
        }
    }
}
