/*
 * Acts as a placeholder row shown in document lists when there is nothing to read or install. It
 * implements the document, group and progress interfaces, but its mutators do nothing and its
 * collections are always empty. Its label text comes from FilterType, Action and Mandatory.
 * Creating an instance resolves the layout service and subscribes to text size changes, which
 * keeps TextScaleFactor current.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Docunet.Model.AppData.Documents;
using Docunet.Extensions;
using Docunet.Services;
using Prism;
using Dordetro.Core.Model.Downloader;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Docunet.Model.Documents
{
    /// <summary>
    /// A special response used when no documents are available for reading.
    /// DO NOT store or upload this response to the remote server.
    /// </summary>
    public class HDocumentUnavailable : IDocumentResponse, IProgress<DownloadBytesProgress>, IHGroupResponse
    {
        public HDocumentUnavailable()
        {
            // Reading LayoutService runs its lazy getter, which resolves the service and
            // subscribes. Nothing else in the class reads it, so without this line TextScaleFactor
            // would stay at -1.
            _ = LayoutService; //Subscribe to text size changed event.
        }

        public bool Visible { get; set; } = true;
        public string Group { get; set; } = string.Empty;
        public string RevisionId { get; set; } = "Latest";
        public HGroupDocumentResponse Parent { get; set; }
        public IHGroupResponse UIParent { get; set; }
        /// <summary>
        /// A new empty collection is built on every read, so anything added to the result is lost.
        /// </summary>
        public List<HDocumentResponse> Documents => new List<HDocumentResponse>();
        public List<HGroupDocumentResponse> Groups => new List<HGroupDocumentResponse>();
        public ObservableCollection<IHGroupResponse> Children => new ObservableCollection<IHGroupResponse>();
        public bool DownloadStarted { get; set; }
        public long SortKeyLong => 0;
        /// <summary>
        /// The setter ignores the value, so SortKey and SortKeyLong always stay at zero.
        /// </summary>
        public string SortKey { get => "0"; set { } } //Dont update anything.
        public string Owner { get; set; }
        public string Name => "No Documents Available";
        public int Level { get => 0; set { } } //Dont update anything.
        public int Depth { get => 0; set { } } //Dont update anything.
        public string Code { get; set; }
        public string CurrentEffectiveTitle { get; set; }
        public string EffectiveDateString { get; set; }
        public bool IsDelete { get; set; }
        /// <summary>
        /// This returns the current time on each read, not a stored date.
        /// </summary>
        public DateTimeOffset EffectiveDate => DateTimeOffset.Now;
        public string FilterType { get; set; }
        public string FutureEffectiveDisplay { get; set; }
        public string FutureEffectiveTitle { get; set; }
        public string GroupId { get => Group; set { } } //Dont update anything.
        public string IndexVersion { get; set; }
        public long LastUpdate { get; set; }
        public bool Mandatory { get; set; }
        public string Designator { get; set; }
        public string RevisionText { get; set; }
        public long SizeInBytes { get; set; }
        /// <summary>
        /// FilterType must be set before Title is read, and Action must also be set when FilterType
        /// is "Updates" and the row is optional. Traced: with "Updates" and Mandatory, or with
        /// "Updates" and Action "update", the result is "No Updates". Any other combination gives
        /// "No Installs".
        /// </summary>
        public string Title { get => FilterType.Equals("Updates") ? Mandatory ? "No Updates" : Action.Equals("update") ? "No Updates" : "No Installs" : "No Installs"; set { } }
        public bool ShowProgressBar => false;
        /// <summary>
        /// The colour is green for the "Updates" filter and red for any other filter; it also
        /// requires FilterType to be non-null.
        /// </summary>
        public Color TitleTextColour => FilterType.Equals("Updates") ? Color.Green : Color.Red;
        public Color MandatoryOptionalColour => Color.Transparent;
        /// <summary>
        /// Android left-aligns the title in one row, while other platforms centre it across three
        /// rows (see TitleTextRowSpan).
        /// </summary>
        public TextAlignment TitleTextAlignment => Device.RuntimePlatform == Device.Android ? TextAlignment.Start : TextAlignment.Center;
        public int TitleTextRowSpan => Device.RuntimePlatform == Device.Android ? 1 : 3;
        public ImageSource UpdatesImage => null;
        public string UpdateReason { get; set; }
        public string Locale { get; set; }
        public bool Delta { get; set; }
        public string UpdateFileName { get; set; }
        /// <summary>
        /// Mandatory wins and gives "Mandatory Documents". Otherwise Action "update" gives
        /// "Optional Documents" under the "Installed" filter and "Optional Documents To Update"
        /// under any other filter. Every remaining case is "Optional Documents To Install".
        /// </summary>
        public string HighLevelGroup => Mandatory ? "Mandatory Documents" : (FilterType.Equals("Installed") && !Mandatory && Action.Equals("update")) ? "Optional Documents" : (!FilterType.Equals("Installed") && !Mandatory && Action.Equals("update")) ? "Optional Documents To Update" : "Optional Documents To Install";
        public bool NoDocumentsPresent { get; set; }
        public string Action { get; set; }
        public string ManualType { get; set; }
        public bool MandatoryRead => false;
        public string MobilePrintingAllowed { get; set; }
        public string MobilePrintingWatermark { get; set; }
        public bool IsExpanded { get => false; set { } }
        public FormattedString DetailsLabel
        {
            get
            {
                var formattedString = new FormattedString();
                // The italic reason span is added even when UpdateReason is empty, unlike
                // DetailsText.
                formattedString.Spans.Add(new Span { Text = RevisionText + " " });
                formattedString.Spans.Add(new Span { Text = UpdateReason, FontAttributes = FontAttributes.Italic });

                return formattedString;
            }
        }
        /// <summary>
        /// This drops the separating space when UpdateReason is null or empty, so "Rev 3" stays
        /// "Rev 3" rather than "Rev 3 ".
        /// </summary>
        public string DetailsText => !string.IsNullOrEmpty(UpdateReason) ? RevisionText + " " + UpdateReason : RevisionText;

        private int bytesReceived;
        public int BytesReceived
        {
            get => bytesReceived;
            set => bytesReceived = value;
        }

        private int totalBytes;
        public int TotalBytes
        {
            get => totalBytes;
            set => totalBytes = value;
        }

        private bool downloadComplete;
        public bool DownloadComplete
        {
            get => downloadComplete;
            set => downloadComplete = value;
        }

        private float downloadPercent;
        public float DownloadPercent
        {
            get => downloadPercent;
            set => downloadPercent = value;
        }

        private string downloadProgressText = string.Empty;
        public string DownloadProgressText
        {
            get => downloadProgressText;
            set => downloadProgressText = value;
        }

        public IDocumentResponse This => this;

        public DocumentResponseGroup Grouping
        {
            get;
            set;
        }

        /// <summary>
        /// The value -1 means no text size change has been received yet.
        /// </summary>
        private double textScaleFactor = -1;
        public double TextScaleFactor
        {
            get => textScaleFactor;
            set
            {
                textScaleFactor = value;
            }
        }

        private ILayoutService layoutService;
        private ILayoutService LayoutService
        {
            get
            {
                if (layoutService == null)
                {
                    // The service is resolved once, and later reads reuse the cached instance.
                    layoutService = (ILayoutService)PrismApplicationBase.Current.Container.Resolve(typeof(ILayoutService));
                    // The handler holds this row only weakly, so the service does not keep it alive.
                    layoutService.SubscribeTextSizeWeakly(this, (row, sender, size) => row.LayoutService_OnTextSizeChanged(sender, size));
                }
                return layoutService;
            }
        }

        /// <summary>
        /// This always returns false, so the placeholder is never hidden by a search.
        /// </summary>
        public bool ViolatesFilter(string search)
        {
            return false;
        }

        /// <summary>
        /// Progress reports are discarded, so the download fields keep whatever values were last
        /// assigned to them.
        /// </summary>
        public void Report(DownloadBytesProgress value)
        {

        }

        public void NotifyInstall()
        {

        }

        public int GetLevel()
        {
            return 0;
        }

        /// <summary>
        /// Returning false tells callers that nothing was removed, since this row has no children.
        /// </summary>
        public bool RemoveDocument(HDocumentResponse document)
        {
            return false;
        }

        public bool RemoveGroup(HGroupDocumentResponse group)
        {
            return false;
        }

        private void LayoutService_OnTextSizeChanged(object sender, double e)
        {
            TextScaleFactor = e;
        }
    }
}
