/*
 * Stands in as a document response with fixed defaults, so it can sit in the same lists and
 * groupings as other responses. The constructor wraps the instance in a DocumentResponseGroup,
 * which reads Group and SortKey from it live. Most members are plain storage, and computed members
 * derive display strings from the stored fields. Only Visible raises a change notification, and
 * the progress and filter members do nothing.
 */
using System;
using System.Globalization;
using Prism.Mvvm;
using Dordetro.Core.Model.Downloader;
using Xamarin.Forms;

namespace Docunet.Model.Documents
{
    public class DocumentUnavailable : BindableBase, IDocumentResponse, IProgress<DownloadBytesProgress>
    {
        public string Group { get; set; } = "";
        public string RevisionId { get; set; } = "Latest";
        /// <summary>
        /// Kept numeric because the grouping parses it as a BigInteger.
        /// </summary>
        public string SortKey { get; set; } = "999999";
        private bool _visible;

        public DocumentUnavailable() 
        {
            // Grouping holds a reference to this object, so later changes to Group are seen by the
            // grouping's equality and sort.
            Grouping = new DocumentResponseGroup(this);
        }

        /// <summary>
        /// Level and Depth always read 0; their setters discard the value.
        /// </summary>
        public int Level { get => 0; set { } }
        public int Depth { get => 0; set { } }

        public bool MandatoryRead { get => false; }


        public string Code { get; set; }
        public string CurrentEffectiveTitle { get; set; }
        public string EffectiveDateString { get; set; }
        public bool IsDelete { get; set; } = false;

        /// <summary>
        /// Parsed with the current culture on every read, so the same string can give different
        /// dates under different cultures. A null string yields the current time and an unparsable
        /// one throws FormatException.
        /// </summary>
        public DateTimeOffset EffectiveDate
        {
            get
            {
                if (EffectiveDateString != null)
                    return DateTimeOffset.Parse(EffectiveDateString, CultureInfo.CurrentCulture.DateTimeFormat);
                return DateTimeOffset.Now;
            }
        }
        public string FilterType { get; set; }
        public string FutureEffectiveDisplay { get; set; }
        public string FutureEffectiveTitle { get; set; }

        /// <summary>
        /// GroupId mirrors Group and ignores assignment.
        /// </summary>
        public string GroupId { get => Group; set { } }
        public string IndexVersion { get; set; }
        public long LastUpdate { get; set; }
        public bool Mandatory { get; set; }
        public string Designator { get; set; }
        public string RevisionText { get; set; }
        public long SizeInBytes { get; set; }
        public string Title { get; set; }
        public string UpdateReason { get; set; }
        public string Locale { get; set; }
        public bool Delta { get; set; }
        public string UpdateFileName { get; set; }
        /// <summary>
        /// Checks run in order: Mandatory wins, then FilterType and Action are compared
        /// case-sensitively and must be non-null. For example, a non-mandatory document with
        /// FilterType "Installed" and Action "update" gives Optional Documents, while Action
        /// "install" falls through to Optional Documents To Install.
        /// </summary>
        public string HighLevelGroup
        {
            get
            {
                if (Mandatory)
                {
                    return "Mandatory Documents";
                }

                if (FilterType.Equals("Installed") && !Mandatory && Action.Equals("update"))
                {
                    return "Optional Documents";
                }

                if (!FilterType.Equals("Installed") && !Mandatory && Action.Equals("update"))
                {
                    return "Optional Documents To Update";
                }

                return "Optional Documents To Install";
            }
        }

        /// <summary>
        /// The only property here that raises PropertyChanged, so bound views refresh on visibility
        /// changes but not on other changes.
        /// </summary>
        public bool Visible { 
            get 
            {
                return _visible;
            }
            set
            {
                _visible = value;
                RaisePropertyChanged(nameof(Visible));
            } 
        }
        public bool NoDocumentsPresent { get; set; }
        public string Action { get; set; }
        public string ManualType { get; set; }
        public string MobilePrintingAllowed { get; set; }
        public string MobilePrintingWatermark { get; set; }
        
        /// <summary>
        /// Builds a new FormattedString on each read: the revision text plus a space, then the
        /// update reason in italics.
        /// </summary>
        public FormattedString DetailsLabel
        {
            get
            {
                FormattedString fs = new FormattedString();
                fs.Spans.Add(new Span() { Text = RevisionText + " " });
                fs.Spans.Add(new Span() { Text = UpdateReason, FontAttributes = FontAttributes.Italic });
                return fs;
            }
        }

        /// <summary>
        /// Drops the reason and its separating space when the reason is null or empty, giving "Rev
        /// 3" rather than "Rev 3 ".
        /// </summary>
        public string DetailsText
        {
            get
            {
                if (!string.IsNullOrEmpty(UpdateReason))
                {
                    return RevisionText + " " + UpdateReason;
                }
                else
                {
                    return RevisionText;
                }
            }
        }

        /// <summary>
        /// The byte counts and download state below are plain storage without change notification.
        /// </summary>
        private int BytesReceived_;
        public int BytesReceived
        {
            get
            {
                return BytesReceived_;
            }
            set
            {
                BytesReceived_ = value;
            }
        }

        private int TotalBytes_;
        public int TotalBytes
        {
            get
            {
                return TotalBytes_;
            }
            set
            {
                TotalBytes_ = value;
            }
        }

        private bool DownloadStarted_ = false;
        public bool DownloadStarted
        {
            get
            {
                return DownloadStarted_;
            }
            set
            {
                DownloadStarted_ = value;
            }
        }

        private bool DownloadComplete_ = false;
        public bool DownloadComplete
        {
            get
            {
                return DownloadComplete_;
            }
            set
            {
                DownloadComplete_ = value;
            }
        }

        private float DownloadPercent_ = 0.0f;
        public float DownloadPercent
        {
            get
            {
                return DownloadPercent_;
            }
            set
            {
                DownloadPercent_ = value;
            }
        }

        private string _downloadProgressText = "";
        public string DownloadProgressText
        {
            get
            {
                return _downloadProgressText;
            }
            set
            {
                _downloadProgressText = value;
            }
        }

        /// <summary>
        /// Returns the instance typed as IDocumentResponse.
        /// </summary>
        public IDocumentResponse This
        {
            get
            {
                return this;
            }
        }

        /// <summary>
        /// Never filters itself out, whatever the search.
        /// </summary>
        public bool ViolatesFilter(string search)
        {
            return false;
        }

        /// <summary>
        /// Progress reports are accepted and ignored.
        /// </summary>
        public void Report(DownloadBytesProgress value)
        {
        }

        public DocumentResponseGroup Grouping
        {
            get;
            set;
        }

        public void NotifyInstall()
        {
        }
    }
}
