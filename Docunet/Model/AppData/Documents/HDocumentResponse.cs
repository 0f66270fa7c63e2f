/*
 * Represents one document entry in a document hierarchy, built from a raw JSON string. Each
 * document attribute is read on demand from a single parsed JObject and cached in a backing field.
 * Assigning JSON clears those caches, so later reads come from the new text. Links to parent
 * groups give the nesting level, a dash-joined group id and a sort-key path. Download state lives
 * in bindable properties, progress reports and search filtering go to a DocumentResponseDelegate,
 * and text scale comes from a layout service resolved on first use.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using Docunet.Model.DataInterfaces;
using Docunet.Model.Documents;
using Docunet.Extensions;
using Docunet.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prism;
using Realms;
using Dordetro.Core.Model.AppData;
using Dordetro.Core.Model.Downloader;
using Xamarin.Essentials;
using Xamarin.Forms;
using static System.FormattableString;
#pragma warning disable 618

namespace Docunet.Model.AppData.Documents
{
    public class HDocumentResponse : AppDataBase, IHDocumentResponseRecord, IProgressResponse,
        IProgress<DownloadBytesProgress>, IDocumentResponse, IHGroupResponse
    {
        /// <summary>
        /// Built from a DateTime with unspecified kind, so the implicit conversion applies the
        /// device's local offset; this is local midnight on 1 Jan 1970, not the UTC epoch. Date
        /// getters fall back to it when no date can be parsed.
        /// </summary>
        private static readonly DateTimeOffset DATEZERO = new DateTime(1970, 1, 1);
        private static readonly ImageSource RedBookImage = StaticMethods.GetImagePath("ic_book_red.png");
        private static readonly ImageSource YellowBookImage = StaticMethods.GetImagePath("ic_book_yellow.png");
        private string owner;

        private IHGroupDocumentResponseRecord parent;
        private string[] splitGroupId;
        private JObject parsedJSON;

        private int bytesReceived;
        private int totalBytes;

        private bool downloadStarted;

        private bool downloadComplete;
        private float downloadPercent;
        private string downloadProgressText;
        private string code;

        private long? sortKey;
        private string s3Key;
        private string currentEffectiveTitle;
        private string effectiveDate;
        private string filterType;
        private string futureEffectiveDisplay;
        private string futureEffectiveTitle;
        private string indexVersion;
        private DateTime lastTimeDownloadTextChangedLocal;
        /// <summary>
        /// long.MinValue means "not read yet", because zero is a real fallback result of
        /// LastUpdate; ClearValues restores this marker.
        /// </summary>
        private long lastUpdatedDate = long.MinValue;
        private bool? mandatory;
        /// <summary>
        /// Receives download progress and search-filter checks; this class only forwards calls to
        /// it.
        /// </summary>
        private DocumentResponseDelegate responseDelegate = new DocumentResponseDelegate();
        private string revisionId;
        private string operatorCode;
        private string revisionInfo;
        private Tag[] tags;
        private string title;
        private string updateReason;
        private string locale;
        private bool? mandatoryRead;

        private bool showProgressBar;
        private bool waiting;
        /// <summary>
        /// -1 means "not loaded"; the first read of TextScaleFactor replaces it from the layout
        /// configuration.
        /// </summary>
        private double textScaleFactor = -1;

        private ILayoutService layoutService;

        public HDocumentResponse()
        {
        }

        /// <summary>
        /// Defaults to an empty object so ParsedJSON can parse before any data is assigned; every
        /// key lookup then misses and the getters return their fallbacks.
        /// </summary>
        private string json = "{}";

        public string JSON
        {
            get => json;
            // Assigning new text must be followed by ClearValues, otherwise getters would keep
            // returning values cached from the previous JSON.
            set
            {
                SetProperty(ref json, value);
                ClearValues();
            }
        }

        /// <summary>
        /// Defaults to "content.vff"; callers may replace it.
        /// </summary>
        public string UpdateFileName { get; set; } = "content.vff";

        public string Owner
        {
            get => owner;
            set => SetProperty(ref owner, value);
        }

        public IHGroupDocumentResponseRecord Parent
        {
            get => parent;
            set => SetProperty(ref parent, value);
        }

        public int Level => GetLevel();

        public IHGroupResponse UIParent { get; set; }

        /// <summary>
        /// Lazy pattern shared by most string getters: an empty field means "not loaded", so a key
        /// that is missing or empty in the JSON is looked up again on every read. The setter
        /// ignores assignments, so values only ever come from JSON.
        /// </summary>
        public string Code
        {
            get
            {
                if (string.IsNullOrEmpty(code))
                    code = ParsedJSON["code"]?.Value<string>() ?? string.Empty;
                return code;
            }
            set
            {
            }
        }

        public string CurrentEffectiveTitle
        {
            get
            {
                if (string.IsNullOrEmpty(currentEffectiveTitle))
                    currentEffectiveTitle = ParsedJSON["currentEffectiveTitle"]?.Value<string>() ?? string.Empty;
                return currentEffectiveTitle;
            }
            set
            {
            }
        }

        /// <summary>
        /// Parses the raw effectiveDate with invariant rules and returns it in the current
        /// culture's general format. Unparseable or missing dates give the formatted DATEZERO, so
        /// the result is never empty.
        /// </summary>
        public string EffectiveDateString
        {
            get
            {
                if (string.IsNullOrEmpty(effectiveDate))
                    effectiveDate = ParsedJSON["effectiveDate"]?.Value<string>() ?? string.Empty;

                if (!string.IsNullOrEmpty(effectiveDate) && DateTimeOffset.TryParse(effectiveDate,
                    CultureInfo.InvariantCulture.DateTimeFormat,
                    DateTimeStyles.None, out var output))
                    return output.ToString(CultureInfo.CurrentCulture.DateTimeFormat);
                return DATEZERO.ToString(CultureInfo.CurrentCulture.DateTimeFormat);
            }
            set
            {
            }
        }

        /// <summary>
        ///     Effective Date
        /// </summary>
        public DateTimeOffset EffectiveDate
        {
            // Reverses EffectiveDateString by parsing its current-culture text, so precision below
            // what the general format shows (such as milliseconds) is lost. Anything that fails to
            // parse yields DATEZERO.
            get
            {
                if (!string.IsNullOrEmpty(EffectiveDateString))
                    try
                    {
                        if (DateTimeOffset.TryParse(EffectiveDateString,
                            CultureInfo.CurrentCulture.DateTimeFormat,
                            DateTimeStyles.None, out var output))
                            return output;
                    }
                    catch (Exception)
                    {
                    }

                return DATEZERO;
            }
        }

        public string FilterType
        {
            get
            {
                if (string.IsNullOrEmpty(filterType))
                    filterType = ParsedJSON["filterType"]?.Value<string>() ?? string.Empty;
                return filterType;
            }
            set
            {
            }
        }

        public string FutureEffectiveDisplay
        {
            get
            {
                if (string.IsNullOrEmpty(futureEffectiveDisplay))
                    futureEffectiveDisplay = ParsedJSON["futureEffectiveDisplay"]?.Value<string>() ?? string.Empty;
                return futureEffectiveDisplay;
            }
            set
            {
            }
        }

        public string FutureEffectiveTitle
        {
            get
            {
                if (string.IsNullOrEmpty(futureEffectiveTitle))
                    futureEffectiveTitle = ParsedJSON["futureEffectiveTitle"]?.Value<string>() ?? string.Empty;
                return futureEffectiveTitle;
            }
            set
            {
            }
        }

        /// <summary>
        /// Empty at top level; otherwise the parent group's id, read through a cast that throws if
        /// Parent is not an HGroupDocumentResponse.
        /// </summary>
        public string Group
        {
            get => Parent == null ? string.Empty : GetParent().id.ToString();
            set
            {
            }
        }

        public string GroupId
        {
            get => BuildGroupId();
            set
            {
            }
        }

        /// <summary>
        /// The first read resolves LayoutService, which also subscribes to text-size changes that
        /// later push values in through the setter.
        /// </summary>
        public double TextScaleFactor
        {
            get
            {
                if (textScaleFactor == -1) textScaleFactor = LayoutService.DocunetConfiguration.TextSize;

                return textScaleFactor;
            }
            set => SetProperty(ref textScaleFactor, value);
        }

        public string IndexVersion
        {
            get
            {
                if (string.IsNullOrEmpty(indexVersion))
                    indexVersion = ParsedJSON["indexVersion"]?.Value<string>() ?? string.Empty;
                return indexVersion;
            }
            set
            {
            }
        }

        /// <summary>
        /// Prefers lastUpdatedDate and falls back to the lastUpdate key when the first is missing
        /// or zero. Example: {"lastUpdate": 42} gives 42. When both are absent the result stays 0,
        /// and the second lookup repeats on each read.
        /// </summary>
        public long LastUpdate
        {
            get
            {
                if (lastUpdatedDate == long.MinValue)
                    lastUpdatedDate = ParsedJSON["lastUpdatedDate"]?.Value<long>() ?? 0L;
                if (lastUpdatedDate == 0)
                    lastUpdatedDate = ParsedJSON["lastUpdate"]?.Value<long>() ?? 0;
                return lastUpdatedDate;
            }
            set
            {
            }
        }

        /// <summary>
        /// A nullable cache, so a stored false counts as loaded and the JSON is read only once per
        /// assignment.
        /// </summary>
        public bool Mandatory
        {
            get
            {
                if (!mandatory.HasValue) mandatory = ParsedJSON["mandatory"]?.Value<bool>() ?? false;
                return mandatory.Value;
            }
            set
            {
            }
        }

        public string Designator
        {
            get
            {
                if (string.IsNullOrEmpty(operatorCode))
                    operatorCode = ParsedJSON["operatorCode"]?.Value<string>() ?? string.Empty;
                return operatorCode;
            }
            set
            {
            }
        }

        /// <summary>
        /// Falls back to "Latest" when the JSON has no revisionId, unlike the other string getters,
        /// which fall back to empty.
        /// </summary>
        public string RevisionId
        {
            get
            {
                if (string.IsNullOrEmpty(revisionId))
                    revisionId = ParsedJSON["revisionId"]?.Value<string>() ?? "Latest";
                return revisionId;
            }
            set
            {
            }
        }

        public string RevisionInfo
        {
            get
            {
                if (string.IsNullOrEmpty(revisionInfo))
                    revisionInfo = ParsedJSON["revisionInfo"]?.Value<string>() ?? string.Empty;
                return revisionInfo;
            }
            set
            {
            }
        }

        public string RevisionText
        {
            get => RevisionInfo;
            set
            {
            }
        }

        public long SizeInBytes { get; set; }

        public string SortKey
        {
            get => SortKeyLong.ToString();
            set
            {
            }
        }

        /// <summary>
        /// Missing tags leave the cache null, so the lookup is tried again on every read.
        /// </summary>
        public Tag[] Tags
        {
            get
            {
                if (tags == null)
                    tags = ParsedJSON["tags"]?.ToObject<Tag[]>() ?? null;
                return tags;
            }
            set
            {
            }
        }

        public string Title
        {
            get
            {
                if (string.IsNullOrEmpty(title))
                    title = ParsedJSON["title"]?.Value<string>() ?? string.Empty;
                return title;
            }
            set
            {
            }
        }

        public string UpdateReason
        {
            get
            {
                if (string.IsNullOrEmpty(updateReason))
                    updateReason = ParsedJSON["updateReason"]?.Value<string>() ?? string.Empty;
                return updateReason;
            }
            set
            {
            }
        }

        public string TagsCommaSeperated => BuildTags();

        public string Locale
        {
            get
            {
                if (string.IsNullOrEmpty(locale))
                    locale = ParsedJSON["locale"]?.Value<string>() ?? string.Empty;
                return locale;
            }
            set
            {
            }
        }

        /// <summary>
        /// Plain auto-properties like this one are set from outside and are not cleared by
        /// ClearValues.
        /// </summary>
        public bool Delta { get; set; }

        /// <summary>
        ///     Determines if we should show the mandatory read and sign checkbox
        /// </summary>
        public bool MandatoryRead
        {
            get
            {
                if (!mandatoryRead.HasValue)
                {
                    var val = ParsedJSON["mandatoryRead"]?.Value<string>() ?? string.Empty;
                    mandatoryRead = val.ToLower() == "true";
                }

                return mandatoryRead.Value;
            }
        }

        /// <summary>
        /// Mandatory documents always go into "Mandatory Documents". For optional ones, only action
        /// "update" is treated specially: filterType "Installed" gives "Optional Documents", any
        /// other filterType gives "Optional Documents To Update". Every other action, such as add
        /// or delete, gives "Optional Documents To Install".
        /// </summary>
        public string HighLevelGroup
        {
            get
            {
                if (Mandatory)
                    return "Mandatory Documents";
                if (FilterType == null)
                {
                    if (!Mandatory && Action.Equals("update"))
                        return "Optional Documents To Update";
                    if (!Mandatory && Action.Equals("delete"))
                        return "Optional Documents To Update";
                    return "Optional Documents To Install";
                }

                if (FilterType.Equals("Installed") && !Mandatory && Action.Equals("update"))
                    return "Optional Documents";
                if (!FilterType.Equals("Installed") && !Mandatory && Action.Equals("update"))
                    return "Optional Documents To Update";
                return "Optional Documents To Install";
            }
        }

        public bool Visible { get => !NoDocumentsPresent; set { } }

        public bool NoDocumentsPresent { get; set; }

        /// <summary>
        /// Unlike most getters, this and the next few are not cached; each read indexes the cached
        /// JObject again.
        /// </summary>
        public string Action
        {
            get => ParsedJSON["action"]?.Value<string>() ?? string.Empty;
            set
            {
            }
        }

        public string ManualType
        {
            get => ParsedJSON["manualType"]?.Value<string>() ?? string.Empty;
            set
            {
            }
        }

        public string MobilePrintingAllowed
        {
            get => ParsedJSON["mobilePrintingAllowed"]?.Value<string>() ?? string.Empty;
            set
            {
            }
        }

        public string MobilePrintingWatermark
        {
            get => ParsedJSON["mobilePrintingWatermark"]?.Value<string>() ?? string.Empty;
            set
            {
            }
        }

        /// <summary>
        /// Returns null rather than empty when the key is missing, so callers must check for null.
        /// </summary>
        public string ReadAndSign
        {
            get => ParsedJSON["readAndSign"]?.Value<string>() ?? null;
            set
            {
            }
        }

        /// <summary>
        /// Looks up the "activeText" application resource on each read; the cast throws if that
        /// resource is missing or is not a Color.
        /// </summary>
        public Color TitleTextColour => (Color)Application.Current.Resources["activeText"];

        /// <summary>
        /// Red for mandatory entries, otherwise the yellow given by the hex value.
        /// </summary>
        public Color MandatoryOptionalColour => Mandatory ? Color.Red : Color.FromHex("#fccf03");

        /// <summary>
        /// A new FormattedString is built on each read: the revision text plus a trailing space,
        /// then the update reason in bold.
        /// </summary>
        public FormattedString DetailsLabel
        {
            get
            {
                var label = new FormattedString();
                label.Spans.Add(new Span {Text = $"{RevisionText} "});
                label.Spans.Add(new Span {Text = UpdateReason, FontAttributes = FontAttributes.Bold});
                return label;
            }
        }

        /// <summary>
        /// Leaves off the separating space when there is no update reason.
        /// </summary>
        public string DetailsText => !string.IsNullOrEmpty(UpdateReason)
            ? $"{RevisionText} {UpdateReason}"
            : RevisionText;

        /// <summary>
        /// Download-progress state: plain bindable values with no logic of their own, set by
        /// whatever drives the download.
        /// </summary>
        public int BytesReceived
        {
            get => bytesReceived;
            set => SetProperty(ref bytesReceived, value);
        }

        public int TotalBytes
        {
            get => totalBytes;
            set => SetProperty(ref totalBytes, value);
        }

        public bool DownloadStarted
        {
            get => downloadStarted;
            set => SetProperty(ref downloadStarted, value);
        }

        public bool DownloadComplete
        {
            get => downloadComplete;
            set => SetProperty(ref downloadComplete, value);
        }

        public float DownloadPercent
        {
            get => downloadPercent;
            set => SetProperty(ref downloadPercent, value);
        }

        public string DownloadProgressText
        {
            get => downloadProgressText;
            set => SetProperty(ref downloadProgressText, value);
        }

        public bool ShowProgressBar
        {
            get => showProgressBar;
            set => SetProperty(ref showProgressBar, value);
        }

        public bool Waiting
        {
            get => waiting;
            set => SetProperty(ref waiting, value);
        }

        public IDocumentResponse This => this;

        public bool IsDelete { get; set; }

        /// <summary>
        /// A document is a leaf. These collection properties return a new empty instance on each
        /// read, so anything added to them is discarded.
        /// </summary>
        public List<HDocumentResponse> Documents => new List<HDocumentResponse>();

        public List<HGroupDocumentResponse> Groups => new List<HGroupDocumentResponse>();

        public ObservableCollection<IHGroupResponse> Children => new ObservableCollection<IHGroupResponse>();

        /// <summary>
        /// Missing sortKey caches 0, so unsorted documents share key 0.
        /// </summary>
        public long SortKeyLong
        {
            get
            {
                if (!sortKey.HasValue)
                    sortKey = ParsedJSON["sortKey"]?.Value<long>() ?? 0;
                return sortKey.Value;
            }
            set
            {
            }
        }

        public string Name => Title;

        public bool IsExpanded
        {
            get => false;
            set
            {
            }
        }

        public string S3Key
        {
            get
            {
                if (string.IsNullOrEmpty(s3Key))
                    s3Key = ParsedJSON["s3Key"]?.Value<string>() ?? string.Empty;
                return s3Key;
            }
            set
            {
            }
        }

        public DateTime LastTimeDownloadTextChanged
        {
            get => lastTimeDownloadTextChangedLocal;
            set => SetProperty(ref lastTimeDownloadTextChangedLocal, value);
        }

        public string UpdateLabel
        {
            get
            {
                if (DownloadStarted) return "Cancel";
                var actionLabel = "Unknown";
                switch (Action)
                {
                    case "add":
                        actionLabel = "Install";
                        break;
                    case "update":
                        actionLabel = "Update";
                        break;
                    case "delete":
                        actionLabel = "Delete";
                        break;
                    case "metadata":
                        actionLabel = "Auto Update";
                        break;
                }

                return actionLabel;
            }
        }

        public string InstallLabel
        {
            get
            {
                if (DownloadStarted) return "Cancel";
                return "Delete";
            }
        }

        public string MetadataHash
        {
            get => ParsedJSON["metadataHash"]?.Value<string>() ?? string.Empty;
            set
            {
            }
        }

        /// <summary>
        /// Hides a base member of the same name. The list runs from the outermost group down to
        /// this document.
        /// </summary>
        public new List<long> SortKeyList => BuildSortKeyList();

        /// <summary>
        /// The explicit interface view of Parent goes through the same cast as GetParent, so it
        /// throws for a parent that is not an HGroupDocumentResponse.
        /// </summary>
        HGroupDocumentResponse IHGroupResponse.Parent
        {
            get => GetParent();
            set => Parent = value;
        }

        /// <summary>
        /// Parsed once per JSON assignment. JObject.Parse throws when the text is not valid JSON or
        /// its root is not an object, and that exception surfaces from whichever getter reads
        /// first.
        /// </summary>
        private JObject ParsedJSON
        {
            get
            {
                if (parsedJSON == null) parsedJSON = JObject.Parse(JSON);
                return parsedJSON;
            }
        }

        /// <summary>
        /// Resolved lazily from the Prism container on first use. If the configuration is missing,
        /// the layout is reset first so TextSize can be read. The handler is subscribed once and
        /// holds this entry only weakly.
        /// </summary>
        private ILayoutService LayoutService
        {
            get
            {
                if (layoutService == null)
                {
                    layoutService =
                        (ILayoutService) Prism.PrismApplicationBase.Current.Container.Resolve(typeof(ILayoutService));
                    // Configuration is read straight after resolving, so it is restored first to
                    // keep TextSize readable.
                    if (layoutService.DocunetConfiguration == null)
                        layoutService.ResetLayout();
                    // The lambda takes the entry as a parameter instead of capturing this, so the
                    // handler itself holds no strong reference to this instance.
                    layoutService.SubscribeTextSizeWeakly(this, (entry, sender, size) => entry.LayoutService_OnTextSizeChanged(sender, size));
                }

                return layoutService;
            }
        }

        /// <summary>
        /// Documents have no children, so both removal methods report that nothing was removed.
        /// </summary>
        public bool RemoveDocument(HDocumentResponse document)
        {
            return false;
        }

        public bool RemoveGroup(HGroupDocumentResponse group)
        {
            return false;
        }

        /// <summary>
        /// Level counts from 1 at the top. Example: a document with no Parent is level 1; under a
        /// group that reports level 2, it is level 3. UIParent alone does not raise the level.
        /// </summary>
        public int GetLevel()
        {
            var level = 0;
            if (UIParent == null && Parent == null)
                level = 0;
            else if (Parent != null) level = GetParent().GetLevel();

            return level + 1;
        }

        /// <summary>
        /// Raises change notifications for the values that depend on DownloadStarted, so bound
        /// labels switch between Cancel and their action text. Any exception from notification is
        /// swallowed.
        /// </summary>
        public void NotifyInstall()
        {
            try
            {
                RaisePropertyChanged("This");
                RaisePropertyChanged("DownloadStarted");
                RaisePropertyChanged("UpdateLabel");
                RaisePropertyChanged("InstallLabel");
            }
            catch
            {
            }
        }

        /// <summary>
        /// IProgress entry point. The delegate receives this entry along with the progress so it
        /// can update the bindable download properties.
        /// </summary>
        public void Report(DownloadBytesProgress progress)
        {
            responseDelegate.Report(this, progress);
        }

        public bool ViolatesFilter(string search)
        {
            return responseDelegate.ViolatesFilter(this, search);
        }

        /// <summary>
        /// Uses the revisionId field directly, not the RevisionId getter, so it is empty until
        /// RevisionId has been read.
        /// </summary>
        public override string ToString()
        {
            return Title + ' ' + Code + ' ' + revisionId + ' ' + RevisionText;
        }

        /// <summary>
        /// Builds the chain of group ids from the top group down to the direct parent. Example: a
        /// parent with Id 12 whose own group id is "4" gives "4-12"; if the parent's group id is
        /// empty, the result is just "12". It is rebuilt on each call.
        /// </summary>
        internal string BuildGroupId()
        {
            if (Parent == null) return string.Empty;
            return !string.IsNullOrEmpty(GetParent().BuildGroupId())
                ? GetParent().BuildGroupId() + "-" + Parent.Id
                : string.Empty + Parent.Id;
        }

        private HGroupDocumentResponse GetParent()
        {
            return (HGroupDocumentResponse) Parent;
        }

        /// <summary>
        /// Cached for the object's lifetime; ClearValues does not reset it, so a later change of
        /// Parent is not reflected.
        /// </summary>
        private string[] GetSplitGroupId()
        {
            if (splitGroupId == null) splitGroupId = BuildGroupId().Split('-');
            return splitGroupId;
        }

        /// <summary>
        /// Called through the weak text-size subscription; assigning through the property lets
        /// bound text resize.
        /// </summary>
        private void LayoutService_OnTextSizeChanged(object sender, double e)
        {
            TextScaleFactor = e;
        }

        /// <summary>
        /// Joins each tag's UpdatedName with commas and no spaces, e.g. "A,B"; returns empty when
        /// there are no tags.
        /// </summary>
        private string BuildTags()
        {
            var tagsQueryData = string.Empty;
            if (Tags != null)
            {
                var tagsEnumerable = new List<Tag>(Tags).ToArray();
                tagsQueryData = string.Join(",", tagsEnumerable.Select(y => y.UpdatedName).ToList());
            }

            return tagsQueryData;
        }

        /// <summary>
        /// Takes the parent's sort-key path and appends this document's key. Example: a parent path
        /// [3] with sortKey 7 gives [3, 7].
        /// </summary>
        private List<long> BuildSortKeyList()
        {
            if (Parent == null)
                return new List<long> {SortKeyLong};
            var list = (Parent as HGroupDocumentResponse).SortKeyList;
            list.Add(SortKeyLong);
            return list;
        }

        /// <summary>
        /// Resets each JSON-derived cache to the marker its getter treats as "not loaded": empty
        /// for strings, null for nullables, long.MinValue for the update time. A new cached JSON
        /// field must be reset here too, or it would keep values from the previous JSON.
        /// </summary>
        private void ClearValues()
        {
            parsedJSON = null;
            title = string.Empty;
            updateReason = string.Empty;
            mandatoryRead = null;
            code = string.Empty;
            sortKey = null;
            s3Key = string.Empty;
            currentEffectiveTitle = string.Empty;
            effectiveDate = string.Empty;
            filterType = string.Empty;
            futureEffectiveDisplay = string.Empty;
            futureEffectiveTitle = string.Empty;
            indexVersion = string.Empty;
            lastUpdatedDate = long.MinValue;
            mandatory = null;
            revisionId = string.Empty;
            operatorCode = string.Empty;
            revisionInfo = string.Empty;
            tags = null;
        }
    }
}
