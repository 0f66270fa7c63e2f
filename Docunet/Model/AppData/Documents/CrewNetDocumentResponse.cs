/*
 * Describes a CrewNet notice as the server lists it, together with its download progress. Almost
 * every property is a plain auto-property that raises no change event; DownloadStarted alone goes
 * through SetProperty. NotifyInstall re-announces DownloadStarted. Code, UpdateFileName and
 * EffectiveDate are derived from the server fields. Progress reports and search filtering are
 * passed to a DocumentResponseDelegate together with this response.
 */
using System;
using Docunet.Model.DataInterfaces;
using Docunet.Model.Documents;
using Dordetro.Core.Model.AppData;
using Dordetro.Core.Model.Downloader;
using Xamarin.Forms;

namespace Docunet.Model.AppData.Documents
{
    /// <summary>
    /// A CrewNet notice as the CrewNet server lists it (lower-case fields are the server's JSON
    /// keys). Its Code is the notice id.
    /// </summary>
    public class CrewNetDocumentResponse : AppDataBase, ICrewNetDocumentResponseRecord, IDocumentResponse, IProgressResponse
    {
        /// <summary>
        /// Report and ViolatesFilter pass this response to it, so both work on this response's own
        /// fields.
        /// </summary>
        private readonly DocumentResponseDelegate responseDelegate = new DocumentResponseDelegate();
        private bool downloadStarted;

        /// <summary>
        /// Code and UpdateFileName are derived from this value.
        /// </summary>
        public int id { get; set; }
        public string readByDate { get; set; }
        public string noticeType { get; set; }
        public long expireDate { get; set; }
        public string title { get; set; }
        public long commenceDate { get; set; }
        public string dateRead { get; set; }
        public string noticeNumber { get; set; }
        public bool downloaded { get; set; }
        public bool noticeSynced { get; set; }
        public string status { get; set; }
        public string Owner { get; set; }
        public string CurrentEffectiveTitle { get; set; }
        public string EffectiveDateString { get; set; }
        public string FilterType { get; set; }
        public string FutureEffectiveDisplay { get; set; }
        public string FutureEffectiveTitle { get; set; }
        public string Group { get; set; } = "CrewNet";
        public string IndexVersion { get; set; }
        public long LastUpdate { get; set; }
        public bool Mandatory { get; set; }
        public string Designator { get; set; }
        public string RevisionText { get; set; }
        public long SizeInBytes { get; set; }
        public string SortKey { get; set; } = "9999";
        public string UpdateReason { get; set; }
        public string Locale { get; set; }
        public bool Delta { get; set; }
        public bool Visible { get; set; } = true;
        public bool NoDocumentsPresent { get; set; }
        public string Action { get; set; }
        public string ManualType { get; set; } = "PDF";
        public string MobilePrintingAllowed { get; set; }
        public string MobilePrintingWatermark { get; set; }
        /// <summary>
        /// These progress fields, down to LastTimeDownloadTextChanged, are plain auto-properties,
        /// so setting them tells no binding.
        /// </summary>
        public int BytesReceived { get; set; }
        public int TotalBytes { get; set; }
        public bool DownloadComplete { get; set; }
        public float DownloadPercent { get; set; }
        public string DownloadProgressText { get; set; }
        public bool MandatoryRead { get; set; }
        public bool IsDelete { get; set; }
        public bool ShowProgressBar { get; set; }
        public bool Waiting { get; set; }
        public DateTime LastTimeDownloadTextChanged { get; set; }

        public bool DownloadStarted
        {
            get => downloadStarted;
            set => SetProperty(ref downloadStarted, value);
        }

        /// <summary>
        /// id 42 gives "42"; there is no setter here, unlike on the stored notice.
        /// </summary>
        public string Code => Convert.ToString(id);

        /// <summary>
        /// Notices have no revisions of their own.
        /// </summary>
        public string RevisionId { get; set; } = "Latest";

        public string S3Key { get; set; }
        public string Title => title;
        public string GroupId => Group;
        public string HighLevelGroup => Group;
        public int Level => 2;
        /// <summary>
        /// id 42 gives "noticeID_42.pdf".
        /// </summary>
        public string UpdateFileName => "noticeID_" + Code + ".pdf";

        /// <summary>
        /// The commence date, a Unix time in milliseconds.
        /// </summary>
        public DateTimeOffset EffectiveDate => DateTimeOffset.FromUnixTimeMilliseconds(commenceDate);

        public FormattedString DetailsLabel
        {
            get
            {
                // A new FormattedString is built on each read.
                var label = new FormattedString();
                // The trailing space separates the number from the bold type; a null noticeNumber
                // leaves just " ".
                label.Spans.Add(new Span { Text = $"{noticeNumber} " });
                label.Spans.Add(new Span { Text = noticeType, FontAttributes = FontAttributes.Bold });
                return label;
            }
        }

        /// <summary>
        /// An empty or null noticeType gives the number alone; "N1" and "Info" give "N1 Info".
        /// </summary>
        public string DetailsText => string.IsNullOrEmpty(noticeType) ? noticeNumber : $"{noticeNumber} {noticeType}";

        /// <summary>
        /// Raises the event without changing the value, so bindings re-read the current
        /// DownloadStarted.
        /// </summary>
        public void NotifyInstall() => RaisePropertyChanged(nameof(DownloadStarted));

        public void Report(DownloadBytesProgress progress) => responseDelegate.Report(this, progress);

        public bool ViolatesFilter(string search) => responseDelegate.ViolatesFilter(this, search);
    }
}
