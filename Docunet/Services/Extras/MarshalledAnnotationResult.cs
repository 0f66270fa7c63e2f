/*
 * Wraps one native annotation record as a bindable list item. The constructor turns each UTF-8
 * pointer field of an Annotation_result into a managed string and maps the status and category
 * codes through lookup helpers. Title, detail, group and favourite are read from, or written to,
 * the referenced document. Several properties are auto-properties or derived values that raise no
 * change events, so the Notify methods must be called after changing Active, SelectedForDelete or
 * the document's title. The text scale comes from a layout service resolved lazily, whose
 * text-size event pushes new values into TextScaleFactor.
 */
using Docunet.Constants;
using Docunet.Model.Documents;
using Prism.Mvvm;
using System;
using System.Runtime.InteropServices;
using Dordetro.Core.Model.ListView;
using Dordetro.Core.Utilities.Unsafe;
using Xamarin.Forms;

namespace Docunet.Services.Extras
{
    public class MarshalledAnnotationResult : BindableBase, IGroupItem
    {
        /// <summary>
        /// Converts each pointer field through StringFromNativeUTF8 and the Status and Category
        /// codes through their lookup helpers; Order, Active and SelectedForDelete keep their
        /// defaults.
        /// </summary>
        public MarshalledAnnotationResult(Annotation_result result, IDocument document)
        {
            Id = UnsafeUtils.StringFromNativeUTF8(result.AnnotationId);
            Anchor = UnsafeUtils.StringFromNativeUTF8(result.Anchor);
            Status = AnnotationStatus.GetStatus(result.Status);
            Text = UnsafeUtils.StringFromNativeUTF8(result.Text);
            Quote = UnsafeUtils.StringFromNativeUTF8(result.Quote);
            Category = AnnotationCategory.GetCategory(result.Category);
            TocTitle = UnsafeUtils.StringFromNativeUTF8(result.TocTitle);
            ManualCode = UnsafeUtils.StringFromNativeUTF8(result.ManualCode);
            ResolvedRevision = UnsafeUtils.StringFromNativeUTF8(result.ResolvedRevision);
            ManualPage = UnsafeUtils.StringFromNativeUTF8(result.ManualPage);
            ReferencedDocument = document;
            // Touching LayoutService resolves it and subscribes to its text-size event now, so
            // size changes reach this item even before TextScaleFactor is first read.
            var _ = LayoutService;
        }

        /// <summary>
        /// Used by Clone; it skips the LayoutService access, so a clone subscribes to text-size
        /// changes only once its TextScaleFactor or the service is first read.
        /// </summary>
        private MarshalledAnnotationResult()
        {
        }

        /// <summary>
        /// Static, so each image source is created once and shared by every item.
        /// </summary>
        private static readonly ImageSource WarningImageSource = (ImageSource)StaticMethods.GetImagePath("ic_error.png");
        private static readonly ImageSource SelectedImageSource = (ImageSource)StaticMethods.GetImagePath("ic_selected.png");
        private static readonly ImageSource NotSelectedImageSource = (ImageSource)StaticMethods.GetImagePath("ic_not_selected.png");
        private ILayoutService layoutService;
        /// <summary>
        /// -1 marks the factor as not yet loaded; the first TextScaleFactor read replaces it with
        /// the configured text size.
        /// </summary>
        private double textScaleFactor = -1;

        public string Id { get; set; }
        public string Anchor { get; set; }
        public AnnotationStatus Status { get; set; }
        public string Text { get; set; }
        public bool HasText => !string.IsNullOrEmpty(Text);
        public string Quote { get; set; }
        /// <summary>
        /// Quotes shorter than 100 characters come back unchanged; anything longer is cut to its
        /// first 100 and gets "..." appended, so a 99-character quote stays at 99 while a 100- or
        /// 150-character quote becomes 103.
        /// </summary>
        public string TruncatedQuote
        {
            get
            {
                var quote = Quote;
                if (quote.Length < 100)
                {
                    return quote;
                }
                quote = quote.Substring(0, 100);
                return quote + "...";
            }
        }
        public int Order { get; set; }
        public AnnotationCategory Category { get; set; }
        public string TocTitle { get; set; }
        public string ManualCode { get; set; }
        public string ResolvedRevision { get; set; }
        public string ManualPage { get; set; }
        public IDocument ReferencedDocument { get; set; }
        /// <summary>
        /// Joins the document's table title and this annotation's TOC title with a colon, e.g.
        /// "Manual" and "Intro" give "Manual: Intro".
        /// </summary>
        public string AnnotationTitle => TableTitle + ": " + TocTitle;
        public string TableTitle => ReferencedDocument.TableTitle;
        public string TableDetail => ReferencedDocument.TableDetail;
        public string TableGroup => ReferencedDocument.TableGroup;
        public string dateRead => string.Empty;
        public string UnreadCount => string.Empty;
        /// <summary>
        /// Reads and writes straight through to the referenced document, so every item sharing that
        /// document sees the same flag.
        /// </summary>
        public bool Favourite
        {
            get => ReferencedDocument.Favourite;
            set => ReferencedDocument.Favourite = value;
        }
        public bool CanGoBack => false;
        public bool Active { get; set; }
        public bool SelectedForDelete { get; set; }
        /// <summary>
        /// The active item wraps its title over several lines; inactive items truncate it at the
        /// end.
        /// </summary>
        public LineBreakMode AnnotationTitleLineBreak => Active ? LineBreakMode.WordWrap : LineBreakMode.TailTruncation;
        /// <summary>
        /// Any status whose Index is not 0 shows the warning icon.
        /// </summary>
        public bool ShowErrorStatus => Status.Index != 0;
        public ImageSource WarningImage => WarningImageSource;
        public ImageSource SelectedImage => SelectedForDelete? SelectedImageSource : NotSelectedImageSource;
        /// <summary>
        /// The getter loads the configured text size on first read; the setter goes through
        /// SetProperty, so bindings are notified when the layout service reports a new size.
        /// </summary>
        public double TextScaleFactor
        {
            get
            {
                if (this.textScaleFactor == -1)
                {
                    this.textScaleFactor = LayoutService.DocunetConfiguration.TextSize;
                }
                return this.textScaleFactor;
            }
            set => SetProperty(ref this.textScaleFactor, value);
        }

        /// <summary>
        /// Resolved from the Prism container on first access and cached; the OnTextSizeChanged
        /// subscription is made in the same step, so it happens at most once per instance.
        /// </summary>
        private ILayoutService LayoutService
        {
            get
            {
                if (this.layoutService == null)
                {
                    this.layoutService = (ILayoutService)(Prism.PrismApplicationBase.Current.Container.Resolve(typeof(ILayoutService)));
                    this.layoutService.OnTextSizeChanged += LayoutService_OnTextSizeChanged;
                }
                return this.layoutService;
            }
        }
        
        /// <summary>
        /// A null id leaves Active untouched; otherwise Active becomes true only when id equals Id.
        /// AnnotationTitleLineBreak is raised too because it is derived from Active.
        /// </summary>
        public void NotifyAnchor(string id)
        {
            if (id != null)
            {
                Active = Id.Equals(id);
                RaisePropertyChanged(nameof(Active));
                RaisePropertyChanged(nameof(AnnotationTitleLineBreak));
            }
        }

        /// <summary>
        /// TableTitle and TableDetail read live from the document and raise nothing themselves, so
        /// call this after the document's title changes.
        /// </summary>
        public void NotifyTitleChanged()
        {
            RaisePropertyChanged(nameof(TableTitle));
            RaisePropertyChanged(nameof(TableDetail));
        }

        /// <summary>
        /// SelectedForDelete is an auto-property that raises nothing, so call this after setting it
        /// to refresh both the flag and the icon derived from it.
        /// </summary>
        public void NotifySelectedForDelete()
        {
            RaisePropertyChanged(nameof(SelectedForDelete));
            RaisePropertyChanged(nameof(SelectedImage));
        }

        public void NotifyActive()
        {
            RaisePropertyChanged(nameof(Active));
        }

        public override string ToString()
        {
            return "Annotation[id:" + Id + ",manualCode:" + ManualCode + ",resolvedRevision:" + ResolvedRevision + ",manualPage:" + ManualPage + ",anchor:" + Anchor + ",tocTitle:" + TocTitle + ",order:" + Order + ",text:" + Text + ",quote:" + Quote + ",status:" + Status + ",category:" + Category + "]";
        }

        /// <summary>
        /// Copies the annotation fields and shares the same document reference; Order, Active and
        /// SelectedForDelete start at their defaults, and the copy loads its own text scale on
        /// demand.
        /// </summary>
        internal MarshalledAnnotationResult Clone()
        {
            var copy = new MarshalledAnnotationResult
            {
                Id = Id,
                Anchor = Anchor,
                Status = Status,
                Text = Text,
                Quote = Quote,
                Category = Category,
                TocTitle = TocTitle,
                ManualCode = ManualCode,
                ResolvedRevision = ResolvedRevision,
                ManualPage = ManualPage,
                ReferencedDocument = ReferencedDocument
            };
            return copy;
        }

        private void LayoutService_OnTextSizeChanged(object sender, double e)
        {
            TextScaleFactor = e;
        }
    }
}
