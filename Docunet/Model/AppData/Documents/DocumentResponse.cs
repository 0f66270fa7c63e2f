/*
 * Holds one document entry returned by the API as a bindable record, plus the download state and
 * display text shown for it in the UI. Every stored value is written through the base class
 * SetProperty. Derived read-only properties build the grouping label, effective date and detail
 * text from those stored values. Download progress callbacks and search filtering go to a
 * DocumentResponseDelegate, which receives this record along with the progress value or search
 * text.
 */
using System;
using System.Globalization;
using Docunet.Model.DataInterfaces;
using Docunet.Model.Documents;
using Dordetro.Core.Model.Downloader;

using Xamarin.Forms;

namespace Docunet.Model.AppData.Documents
{
    /// <summary>
    /// Realm object that represents Document Response from the API - also includes UI logic from original delegate
    /// </summary>
    public class DocumentResponse :
        Dordetro.Core.Model.AppData.AppDataBase,
        IDocumentResponseRecord,
        IDocumentResponse,
        IProgress<DownloadBytesProgress>,
        IProgressResponse
    {
        /// <summary>
        /// Each record gets its own delegate instance, and Report and ViolatesFilter pass this
        /// record to it as an argument.
        /// </summary>
        readonly DocumentResponseDelegate responseDelegate = new DocumentResponseDelegate();

        /// <summary>
        /// Backing fields for the API values. In this class each one is assigned only inside its
        /// property setter, through SetProperty.
        /// </summary>
        private string code;
        private string owner;
        private string currentEffectiveTitle;
        private string effectiveDateString;
        private string filterType;
        private string futureEffectiveDate;
        private string futureEffectiveTitle;
        private string group;
        private string indexVersion;
        private long lastUpdate;
        private bool mandatory;
        private string designator;
        private string revisionId;
        private string revisionText;
        private long sizeInBytes;
        private string sortKey;
        private string title;
        private string updateReason;
        private string locale;
        private bool delta;
        private bool noDocumentsPresent;
        private string action;
        private string manualType;
        private string mobilePrintingAllowed;
        private string mobilePrintingWatermark;
        /// <summary>
        /// From here on the fields hold download and display state rather than API values. The
        /// download counters are int, while SizeInBytes above is long.
        /// </summary>
        private int bytesReceived;
        private int totalBytes;
        private bool downloadStarted;
        private bool downloadComplete;
        private float downloadPercent;
        private string downloadProgressText;
        private string updateFileName;
        private bool showProgressBar;
        private bool waiting;
        private DateTime lastTimeDownloadTextChanged;

        public string Owner 
        { 
            get 
            { 
                return this.owner; 
            }
            set 
            { 
                this.SetProperty(ref this.owner, value); 
            } 
        }

        public string Code 
        { 
            get 
            { 
                return this.code; 
            }
            set 
            { 
                this.SetProperty(ref this.code, value); 
            } 
        }

        public string CurrentEffectiveTitle 
        { 
            get 
            { 
                return this.currentEffectiveTitle; 
            }
            set 
            { 
                this.SetProperty(ref this.currentEffectiveTitle, value); 
            } 
        }

        public string EffectiveDateString 
        { 
            get 
            { 
                return this.effectiveDateString; 
            }
            set 
            { 
                this.SetProperty(ref this.effectiveDateString, value); 
            } 
        }

        public string FilterType 
        { 
            get 
            { 
                return this.filterType; 
            }
            set 
            { 
                this.SetProperty(ref this.filterType, value); 
            } 
        }

        public string FutureEffectiveDate 
        { 
            get 
            { 
                return this.futureEffectiveDate; 
            }
            set 
            { 
                this.SetProperty(ref this.futureEffectiveDate, value); 
            } 
        }

        public string FutureEffectiveTitle 
        { 
            get 
            { 
                return this.futureEffectiveTitle; 
            }
            set 
            { 
                this.SetProperty(ref this.futureEffectiveTitle, value); 
            } 
        }

        public string Group 
        { 
            get 
            { 
                return this.group; 
            }
            set 
            { 
                this.SetProperty(ref this.group, value); 
            } 
        }

        public string IndexVersion 
        { 
            get 
            { 
                return this.indexVersion; 
            }
            set 
            { 
                this.SetProperty(ref this.indexVersion, value); 
            } 
        }

        public long LastUpdate 
        { 
            get 
            { 
                return this.lastUpdate; 
            }
            set 
            { 
                this.SetProperty(ref this.lastUpdate, value); 
            } 
        }

        public bool Mandatory 
        { 
            get 
            { 
                return this.mandatory; 
            }
            set 
            { 
                this.SetProperty(ref this.mandatory, value); 
            } 
        }

        public string Designator 
        { 
            get 
            { 
                return this.designator; 
            }
            set 
            { 
                this.SetProperty(ref this.designator, value); 
            } 
        }

        public string RevisionId 
        { 
            get 
            { 
                return this.revisionId; 
            }
            set 
            { 
                this.SetProperty(ref this.revisionId, value); 
            } 
        }

        public string RevisionText 
        { 
            get 
            { 
                return this.revisionText; 
            }
            set 
            { 
                this.SetProperty(ref this.revisionText, value); 
            } 
        }

        public long SizeInBytes 
        { 
            get 
            { 
                return this.sizeInBytes; 
            }
            set 
            { 
                this.SetProperty(ref this.sizeInBytes, value); 
            } 
        }

        public string SortKey 
        { 
            get 
            { 
                return this.sortKey; 
            }
            set 
            { 
                this.SetProperty(ref this.sortKey, value); 
            } 
        }

        public string Title 
        { 
            get 
            { 
                return this.title; 
            }
            set 
            { 
                this.SetProperty(ref this.title, value); 
            } 
        }

        public string UpdateReason 
        { 
            get 
            { 
                return this.updateReason; 
            }
            set 
            { 
                this.SetProperty(ref this.updateReason, value); 
            } 
        }

        public string Locale 
        { 
            get 
            { 
                return this.locale; 
            }
            set 
            { 
                this.SetProperty(ref this.locale, value); 
            } 
        }

        public bool Delta 
        { 
            get 
            { 
                return this.delta; 
            }
            set 
            { 
                this.SetProperty(ref this.delta, value); 
            } 
        }

        public bool NoDocumentsPresent 
        { 
            get 
            { 
                return this.noDocumentsPresent; 
            }
            set 
            { 
                this.SetProperty(ref this.noDocumentsPresent, value); 
            } 
        }

        public string Action 
        { 
            get 
            { 
                return this.action; 
            }
            set 
            { 
                this.SetProperty(ref this.action, value); 
            } 
        }

        public string ManualType 
        { 
            get 
            { 
                return this.manualType; 
            }
            set 
            { 
                this.SetProperty(ref this.manualType, value); 
            } 
        }

        public string MobilePrintingAllowed 
        { 
            get 
            { 
                return this.mobilePrintingAllowed; 
            }
            set 
            { 
                this.SetProperty(ref this.mobilePrintingAllowed, value); 
            } 
        }

        public string MobilePrintingWatermark 
        { 
            get 
            { 
                return this.mobilePrintingWatermark; 
            }
            set 
            { 
                this.SetProperty(ref this.mobilePrintingWatermark, value); 
            } 
        }

        /// <summary>
        /// Level always reads 0, and the empty setter throws away any value assigned to it.
        /// </summary>
        public int Level 
        { 
            get 
            {
                return 0;
            } 
            set {}
        }

        /// <summary>
        /// Depth works like Level: it always reads 0 and ignores assignments.
        /// </summary>
        public int Depth 
        { 
            get 
            {
                return 0;
            } 
            set {}
        }

        /// <summary>
        /// Computed on every read, so repeated reads with a null date return different moments.
        /// </summary>
        public DateTimeOffset EffectiveDate
        {
            get 
            {
                // A null string falls through to DateTimeOffset.Now. An empty or malformed string
                // reaches Parse, which throws FormatException.
                if (EffectiveDateString != null)
                {
                    // Parsing uses the device's current culture, so the same text can give
                    // different dates. For example, "03/04/2020" is 3 April under en-GB but 4
                    // March under en-US.
                    return DateTimeOffset.Parse(EffectiveDateString, CultureInfo.CurrentCulture.DateTimeFormat);
                }
                return DateTimeOffset.Now;
            }
        }

        /// <summary>
        /// Plain auto-property, so unlike the API fields it doesn't go through SetProperty.
        /// </summary>
        public string FutureEffectiveDisplay { get; set; }

        /// <summary>
        /// Read-only mirror of Group. Callers that need to change it must assign Group instead.
        /// </summary>
        public string GroupId
        {
            get
            {
                return Group;
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Always false, whatever Mandatory holds.
        /// </summary>
        public bool MandatoryRead
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Picks one of four fixed labels in a fixed order: mandatory first, then the "not
        /// installed" branch, then filter-specific update checks. All comparisons use
        /// case-sensitive string.Equals on the instance, so Action must be non-null whenever
        /// Mandatory is false, and FilterType must be non-null on the last two checks.
        /// </summary>
        public string HighLevelGroup
        {
            get
            {
                if (this.Mandatory) // Mandatory
                {
                    return "Mandatory Documents";
                }
                // A null FilterType is handled before any FilterType.Equals call, so the later
                // checks never run on null.
                if (this.FilterType == null) // Not Installed
                {
                    if (!this.Mandatory && this.Action.Equals("update")) // Optional - To update
                    {
                        return "Optional Documents To Update";
                    }
                    if (!this.Mandatory && this.Action.Equals("delete")) // Optional - To Update
                    {
                        return "Optional Documents To Update";
                    }
                    // Reached when FilterType is null and Action is neither "update" nor "delete".
                    return "Optional Documents To Install";
                }
                    
                // An installed optional document with Action "update" gets the plain "Optional
                // Documents" label. Without a filter type, the same document would get "Optional
                // Documents To Update".
                if (this.FilterType.Equals("Installed") && !this.Mandatory && this.Action.Equals("update")) // Optional - To Update
                {
                    return "Optional Documents";
                }
                if (!this.FilterType.Equals("Installed") && !this.Mandatory && this.Action.Equals("update")) // Optional - To Update
                {
                    return "Optional Documents To Update";
                }
                // Every remaining case lands here, including a "delete" action with a non-null
                // FilterType. For example, FilterType "Installed" with Action "delete" gives
                // "Optional Documents To Install".
                return "Optional Documents To Install";
            }
        }

        /// <summary>
        /// Visible is the inverse of NoDocumentsPresent, and its empty setter discards assignments.
        /// </summary>
        public bool Visible 
        { 
            get 
            {
                return !this.NoDocumentsPresent;
            } 
            set {}
        }

        public FormattedString DetailsLabel
        {
            // A new FormattedString is built on every read, so spans from an earlier read are
            // never reused.
            get
            {
                FormattedString formattedString = new FormattedString();
                // The trailing space separates the two spans. A null RevisionText concatenates as
                // empty, leaving just " ".
                formattedString.Spans.Add(new Span { Text = this.RevisionText + " " });
                // Only the update reason is bold, and it is added even when null or empty.
                formattedString.Spans.Add(new Span { Text = this.UpdateReason, FontAttributes = FontAttributes.Bold });
                return formattedString;
            }
        }

        public string DetailsText
        {
            get
            {
                // The separator is added only when there is a reason. For example, "Rev 3" with
                // reason "Amended" gives "Rev 3 Amended", and "Rev 3" with a null reason gives
                // "Rev 3".
                if (!String.IsNullOrEmpty(UpdateReason))
                {
                    // A null RevisionText with reason "Amended" gives " Amended", because null
                    // concatenates as empty.
                    return this.RevisionText + " " + this.UpdateReason;
                }
                return this.RevisionText;
            }
        }

        public int BytesReceived 
        { 
            get 
            { 
                return this.bytesReceived; 
            }
            set 
            { 
                this.SetProperty(ref this.bytesReceived, value); 
            } 
        }

        public int TotalBytes 
        { 
            get 
            { 
                return this.totalBytes; 
            }
            set 
            { 
                this.SetProperty(ref this.totalBytes, value); 
            } 
        }

        public bool DownloadStarted 
        { 
            get 
            { 
                return this.downloadStarted; 
            }
            set 
            { 
                this.SetProperty(ref this.downloadStarted, value); 
            } 
        }

        public bool DownloadComplete 
        { 
            get 
            { 
                return this.downloadComplete; 
            }
            set 
            { 
                this.SetProperty(ref this.downloadComplete, value); 
            } 
        }

        public float DownloadPercent 
        { 
            get 
            { 
                return this.downloadPercent; 
            }
            set 
            { 
                this.SetProperty(ref this.downloadPercent, value); 
            } 
        }

        public string DownloadProgressText 
        { 
            get 
            { 
                return this.downloadProgressText; 
            }
            set 
            { 
                this.SetProperty(ref this.downloadProgressText, value); 
            } 
        }

        public bool ShowProgressBar 
        { 
            get 
            { 
                return this.showProgressBar; 
            }
            set 
            { 
                this.SetProperty(ref this.showProgressBar, value); 
            } 
        }

        public bool Waiting 
        { 
            get 
            { 
                return this.waiting; 
            }
            set 
            { 
                this.SetProperty(ref this.waiting, value); 
            } 
        }

        /// <summary>
        /// Plain auto-property, so unlike the download fields around it, it doesn't go through
        /// SetProperty.
        /// </summary>
        public bool IsDelete { get; set; }

        public string UpdateFileName 
        { 
            get 
            { 
                return this.updateFileName; 
            }
            set 
            { 
                this.SetProperty(ref this.updateFileName, value); 
            } 
        }

        public DateTime LastTimeDownloadTextChanged 
        { 
            get 
            { 
                return this.lastTimeDownloadTextChanged; 
            }
            set 
            { 
                this.SetProperty(ref this.lastTimeDownloadTextChanged, value); 
            } 
        }

        public void NotifyInstall()
        {
        }

        /// <summary>
        /// Implements IProgress&lt;DownloadBytesProgress&gt; by passing each progress value,
        /// together with this record, to the delegate. The handling of progress values therefore
        /// lives in DocumentResponseDelegate rather than here.
        /// </summary>
        public void Report(DownloadBytesProgress progress)
        {
            this.responseDelegate.Report(this, progress);
        }

        /// <summary>
        /// The delegate gets this record and the search text and returns the result unchanged.
        /// </summary>
        public bool ViolatesFilter(string search)
        {
            return this.responseDelegate.ViolatesFilter(this, search);
        }
    }
}
