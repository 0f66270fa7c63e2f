/*
 * Represents one tab entry read from JSON and shown as a list item. It exposes the group-item
 * display properties, most of them fixed or empty, and tracks whether the tab is active. Its text
 * scale comes lazily from the layout service resolved from the Prism container and then follows
 * that service's text-size event.
 */
using Docunet.Services;
using Newtonsoft.Json;
using Prism.Mvvm;
using Realms;
using Dordetro.Core.Model.ListView;

namespace Docunet.Model.Documents {
	[JsonObject("tab_data")]
	public class TabData : BindableBase, IGroupItem {
		private bool active = false;
		private ILayoutService layoutService;

		[JsonProperty("tab_code")] public string Code { get; set; }
		[JsonProperty("tab_grouptext")] public string GroupText { get; set; }
		[JsonProperty("tab_text")] public string Text { get; set; }
		[JsonProperty("tab_linkfilename")] public string LinkFileName { get; set; }
		[JsonProperty("tab_linkid")] public string LinkId { get; set; }
		[JsonProperty("tab_seq")] public int Sequence { get; set; }
		/// <summary>
		/// The setter raises the change on every assignment, even when the value is unchanged.
		/// </summary>
		[Ignored] public bool Active {
			get { return active; }
			set {
				active = value;
				RaisePropertyChanged("Active");
			}
		}
		[Ignored] public string TableTitle => Text;
		[Ignored] public string TableDetail => string.Empty;
		[Ignored] public string dateRead => string.Empty;
		[Ignored] public string UnreadCount => string.Empty;
		[Ignored] public string TableGroup => GroupText;
		[Ignored] public bool Favourite {
			get { return false; }
			set { /* empty */ }
		}
		[Ignored] public bool CanGoBack => false;
		/// <summary>
		/// -1 means not yet read; the first read fetches TextSize from the configuration.
		/// </summary>
		private double textScaleFactor = -1;
		public double TextScaleFactor {
			get {
				if (textScaleFactor == -1)
				{
					textScaleFactor = LayoutService.DocunetConfiguration.TextSize;
				}

				return textScaleFactor;
			}
			set => SetProperty(ref textScaleFactor, value);
		}
		/// <summary>
		/// On first resolution, a missing configuration is reset and the handler is attached once
		/// per instance. Through that handler the service keeps a strong reference to this tab.
		/// </summary>
		private ILayoutService LayoutService {
			get {
				if (layoutService == null) {
					layoutService = (ILayoutService)Prism.PrismApplicationBase.Current.Container.Resolve(typeof(ILayoutService));

					if (layoutService.DocunetConfiguration == null) {
						layoutService.ResetLayout();
					}

					layoutService.OnTextSizeChanged += LayoutService_OnTextSizeChanged;
				}

				return layoutService;
			}
		}

		/// <summary>
		/// Re-raises Active so bindings refresh without changing its value.
		/// </summary>
		public void RaiseActive() => RaisePropertyChanged("Active");

		private void LayoutService_OnTextSizeChanged(object sender, double e) {
			TextScaleFactor = e;
		}
	}
}
