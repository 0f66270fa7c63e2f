/*
 * Builds the documents tab as a tree of groups and documents, and lets the user move through a
 * document's table of contents, notices and revisions. DisplayDocumentsOnTable rebuilds the tree
 * from the document service on every filter, tag or favourites change, and keeps each group's
 * expanded state by id. Taps, holds and swipes go through commands to the current-position
 * service. Hold and plain-tap opens of documents and sections share a busy flag, so a second open
 * is ignored while one is still pending. Which table level is shown is tracked here and in the web
 * view service's table state, and HandleTableBack walks back through those levels. Destroy removes
 * every handler that the constructor attaches.
 */
using Docunet.Events;
using Docunet.Events.Table;
using Docunet.Internal;
using Docunet.Model;
using Docunet.Model.AppData.Documents;
using Docunet.Model.Documents;
using Docunet.Services;
using Dordetro.Core.Events;
using Dordetro.Core.Services.Interfaces;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using IAppService = Docunet.Services.IAppService;

namespace Docunet.ViewModels.TabbedPages
{
    /// <summary>
    /// View model for the documents tab: the installed documents as a tree of groups (HTreeData),
    /// the table of contents of the chosen document (DocunetWebViewService.TableSections), its
    /// notices and revisions, favourites and the document filters.
    /// </summary>
    public class DocumentLibraryPageViewModel : ViewModelBase, IIconChange
    {
        /// <summary>
        /// Static, so the icon is loaded once and shared by every instance of the view model.
        /// </summary>
        private static readonly ImageSource OpenInNewTabImageSource = StaticMethods.GetImagePath("openinnewtab.png");

        private readonly IDocunetWebViewService docunetWebViewService;
        private readonly IDocumentService documentService;
        private readonly ILayoutService layoutService;
        private readonly IStorageService storageService;
        private readonly ICurrentDocumentPositionService positionService;
        private readonly IPageDialogService pageDialogService;
        private readonly ITagService tagService;

        private bool isSelected;
        private bool isFilterVisible;
        private bool displayFavourites;
        /// <summary>
        /// Set to true when the initialised event arrives; the public property also ORs in the
        /// service's live flag.
        /// </summary>
        private bool storageServiceInitialised;
        /// <summary>
        /// True after a section with children has been expanded into the table. HandleTableBack
        /// reads it to pick its first back step, and opening a document resets it.
        /// </summary>
        private bool showingChildSections;
        /// <summary>
        /// Shared by OpenDocument and OpenSection, which return at once while it is set. A second
        /// tap during a pending dialog or open is dropped, not queued.
        /// </summary>
        private bool busy;
        private string documentFilterString = string.Empty;
        private ObservableCollection<object> hTreeData = new ObservableCollection<object>();
        /// <summary>
        /// Filled by GetGroup during each rebuild and read by SortKeyOf. It is keyed by HGroup
        /// instance, so it is cleared at the start of every rebuild.
        /// </summary>
        private readonly Dictionary<HGroup, string> groupSortKeys = new Dictionary<HGroup, string>();

        public DocumentLibraryPageViewModel(
            INavigationService navigationService,
            IEventAggregator eventAggregator,
            ILoggingService loggingService,
            IAppService appService,
            IDocunetWebViewService docunetWebViewService,
            IDocumentService documentService,
            ILayoutService layoutService,
            IStorageService storageService,
            ICurrentDocumentPositionService currentDocumentPositionService,
            IPageDialogService pageDialogService,
            ITagService tagService
        ) : base(navigationService, appService, loggingService, eventAggregator)
        {
            this.docunetWebViewService = docunetWebViewService;
            this.documentService = documentService;
            this.layoutService = layoutService;
            this.storageService = storageService;
            this.pageDialogService = pageDialogService;
            this.tagService = tagService;
            positionService = currentDocumentPositionService;

            // The short-press command is the same instance as the plain one. The hold variants
            // pass true, which asks for confirmation and opens in a new tab.
            DisplayDocumentSections = new DelegateCommand<IDocument>(async d => await OpenDocument(d, false));
            ShortPressDocumentSections = DisplayDocumentSections;
            HoldToDisplayDocumentSections = new DelegateCommand<IDocument>(async d => await OpenDocument(d, true));
            // Changes only the table and never calls the position service, unlike
            // DisplayDocumentSections.
            DisplayOnlyDocumentSections = new DelegateCommand<IDocument>(HandleDisplayDocumentSections);
            HandleToggleFavoriteCommand = new DelegateCommand<IDocument>(ToggleFavourite);

            DisplayContentSections = new DelegateCommand<TableContentSection>(async s => await OpenSection(s, false));
            ShortPressContentSections = DisplayContentSections;
            HoldToDisplayContentSections = new DelegateCommand<TableContentSection>(async s => await OpenSection(s, true));
            // A swipe clears the swipe visual first and opens the section in a new tab with no
            // confirmation dialog.
            SwipeToDisplayContentSections = new DelegateCommand<TableContentSection>(async s =>
            {
                ResetSwipe?.Invoke(this, EventArgs.Empty);
                await OpenSectionInNewTab(s);
            });
            DisplayOnlyContentSections = new DelegateCommand<TableContentSection>(HandleDisplayContentSections);

            DisplayNoticesAndRevisions = new DelegateCommand<TabData>(async t => await OpenNotice(t, false));
            ShortPressNoticesAndRevisions = DisplayNoticesAndRevisions;
            HoldToDisplayNoticesAndRevisions = new DelegateCommand<TabData>(async t => await OpenNotice(t, true));
            SwipeToDisplayNoticesAndRevisions = new DelegateCommand<TabData>(async t =>
            {
                ResetSwipe?.Invoke(this, EventArgs.Empty);
                await positionService.UserOpensLinkInNewTab(CurrentDocument, t);
            });
            NoticesAndRevisionsCommand = new DelegateCommand<string>(label => docunetWebViewService.HandleNoticesAndRevisions(label));
            TableBackCommand = new DelegateCommand(HandleTableBack);
            DocumentInfoCommand = new DelegateCommand(() => ShowDocInfoPopup?.Invoke(this, EventArgs.Empty));

            // The current flag is read before subscribing, so an initialisation that already
            // happened is not missed.
            storageServiceInitialised = storageService.Initialised;
            // Each subscription and handler added here has a matching removal in Destroy. A new
            // one needs one there too, or the services keep this view model alive after its page
            // is gone.
            EventAggregator.GetEvent<StorageServiceInitialisedEvent>().Subscribe(HandleStorageServiceInitialised);
            EventAggregator.GetEvent<ReloadTableContentsEvent>().Subscribe(DisplayDocumentsOnTable);
            EventAggregator.GetEvent<DisplayDocumentSectionsEvent>().Subscribe(HandleDisplayDocumentSections);
            EventAggregator.GetEvent<ScrollToDocumentEvent>().Subscribe(HandleScrollToDocument);
            docunetWebViewService.OnShowSectionOnTOC += DocunetWebViewService_OnShowSectionOnTOC;
            docunetWebViewService.PropertyChanged += DocunetWebViewService_PropertyChanged;
            layoutService.OnTextSizeChanged += LayoutService_OnTextSizeChanged;
            tagService.OnSaveTagChanges += TagService_OnSaveTagChanges;
            documentService.DocumentFilterChanged += DocumentService_DocumentFilterChanged;
        }

        public event EventHandler ShowFilters;
        public event EventHandler HideFilters;
        public event EventHandler DismissPopup;
        public event EventHandler<IDocument> ScrollDocumentEvent;
        public event EventHandler ResetSwipe;
        public event ShowSectionOnTOC onShowSectionOnTOC;
        public event EventHandler ShowDocInfoPopup;

        public DelegateCommand<IDocument> DisplayDocumentSections { get; }
        public DelegateCommand<IDocument> HoldToDisplayDocumentSections { get; }
        public DelegateCommand<IDocument> ShortPressDocumentSections { get; }
        public DelegateCommand<IDocument> DisplayOnlyDocumentSections { get; }
        public DelegateCommand<IDocument> HandleToggleFavoriteCommand { get; }
        public DelegateCommand<TableContentSection> DisplayContentSections { get; }
        public DelegateCommand<TableContentSection> HoldToDisplayContentSections { get; }
        public DelegateCommand<TableContentSection> ShortPressContentSections { get; }
        public DelegateCommand<TableContentSection> DisplayOnlyContentSections { get; }
        public DelegateCommand<TableContentSection> SwipeToDisplayContentSections { get; }
        public DelegateCommand<TabData> DisplayNoticesAndRevisions { get; }
        public DelegateCommand<TabData> HoldToDisplayNoticesAndRevisions { get; }
        public DelegateCommand<TabData> ShortPressNoticesAndRevisions { get; }
        public DelegateCommand<TabData> SwipeToDisplayNoticesAndRevisions { get; }
        public DelegateCommand<string> NoticesAndRevisionsCommand { get; }
        public DelegateCommand TableBackCommand { get; }
        public DelegateCommand DocumentInfoCommand { get; }

        public IDocunetWebViewService DocunetWebViewService => docunetWebViewService;
        public ILayoutService LayoutService => layoutService;
        public ImageSource OpenInNewTabImage => OpenInNewTabImageSource;

        public bool IsSelected
        {
            get => isSelected;
            set
            {
                // CurrentIcon depends on IsSelected, so it is raised by hand, even when
                // SetProperty found no change.
                SetProperty(ref isSelected, value);
                RaisePropertyChanged(nameof(CurrentIcon));
            }
        }

        public string CurrentIcon => IsSelected ? "ic_action_documents_selected.png" : "ic_action_documents.png";

        /// <summary>The groups and documents shown by the library tree (HGroup nodes hold Children).</summary>
        public ObservableCollection<object> HTreeData
        {
            get => hTreeData;
            // The whole collection is replaced rather than edited, so bindings see a single change
            // per rebuild.
            private set => SetProperty(ref hTreeData, value);
        }

        /// <summary>The tags; the selected ones (chosen in the tags popup) filter the library.</summary>
        public ObservableCollection<Tag> Tags => tagService.AllTags;

        /// <summary>The chips of the document filter (DocumentFilterItem), a new list after each rebuild.</summary>
        public List<DocumentFilterItem> DocumentFilters => documentService.DocumentFilters.ToList();

        public bool ShowDocumentLibrary
        {
            // The state lives in the web view service. Changes made there come back through
            // DocunetWebViewService_PropertyChanged, which raises this property and
            // ShowTableSections.
            get => docunetWebViewService.ShowDocumentLibrary;
            set => docunetWebViewService.ShowDocumentLibrary = value;
        }

        /// <summary>The table of contents is shown whenever the library tree is not.</summary>
        public bool ShowTableSections => !ShowDocumentLibrary;

        public bool ShowNotices => docunetWebViewService.ShowNotices;

        public bool StorageServiceInitialised => storageServiceInitialised || storageService.Initialised;

        public bool IsFilterVisible
        {
            get => isFilterVisible;
            set
            {
                // ShowFilters or HideFilters fires only on a real change; CheckAppMode re-fires it
                // unconditionally.
                if (SetProperty(ref isFilterVisible, value))
                {
                    (value ? ShowFilters : HideFilters)?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public bool DisplayFavourites
        {
            get => displayFavourites;
            set
            {
                if (SetProperty(ref displayFavourites, value))
                {
                    // Toggling favourites rebuilds the tree at once, so IsListed applies the new
                    // value.
                    DisplayDocumentsOnTable(new ReloadTableContentsData(false));
                }
            }
        }

        public string DocumentFilterString
        {
            get => documentFilterString;
            set
            {
                // Null is stored as an empty string, so IsListed's whitespace check works. Setting
                // null while already empty raises nothing and skips the rebuild.
                if (SetProperty(ref documentFilterString, value ?? string.Empty))
                {
                    DisplayDocumentsOnTable(new ReloadTableContentsData(false));
                }
            }
        }

        /// <summary>
        /// Read through the web view service on each access, so it follows whatever table state the
        /// service holds at that moment.
        /// </summary>
        private IDocument CurrentDocument => docunetWebViewService.CurrentTableState.CurrentDocument;

        // Values of the document information popup, read from the document whose contents are shown.
        public string DocumentTitle => CurrentDocument?.TableTitle;
        public string RevisionInfo => CurrentDocument?.Response?.RevisionText;
        public string Code => CurrentDocument?.Code;
        public string UpdateReason => CurrentDocument?.Response?.UpdateReason;
        /// <summary>
        /// Only HDocument has Tags; any other document kind gives null.
        /// </summary>
        public string Tag => (CurrentDocument as HDocument)?.Tags;

        /// <summary>
        /// Rebuilds the library tree from the installed documents: each document goes under the
        /// chain of groups of its response (sorted by sort key), CrewNet notices under one CrewNet
        /// group, and the rest at the root. BRANDING, non-favourites while favourites are shown, and
        /// documents failing the filter text are left out; the expanded state of groups is kept.
        /// </summary>
        public void DisplayDocumentsOnTable(ReloadTableContentsData data)
        {
            // Rebuilding creates new group objects, so expansion is captured by id from the old
            // tree first. A group id with no entry starts expanded.
            var expanded = new Dictionary<long, bool>();
            RememberExpansion(HTreeData, expanded);

            var roots = new List<object>();
            // Cleared before GetGroup refills it for this build.
            groupSortKeys.Clear();
            var groups = new Dictionary<long, HGroup>();
            HCrewnetGroup crewNet = null;

            // A null document list is treated as empty, which gives an empty tree.
            foreach (var document in documentService.Documents ?? new List<IDocument>())
            {
                if (!IsListed(document))
                {
                    continue;
                }

                if (document is CrewNetDocument notice)
                {
                    if (crewNet == null)
                    {
                        // The CrewNet group is created lazily, only when at least one notice
                        // passes IsListed. Its fixed id of -1 lets its expansion survive rebuilds
                        // through the same dictionary as server groups.
                        crewNet = new HCrewnetGroup { Id = -1 };
                        // For example, if it was collapsed last time, expanded[-1] is false,
                        // TryGetValue succeeds and IsExpanded becomes false. With no entry the
                        // result is true.
                        crewNet.IsExpanded = !expanded.TryGetValue(crewNet.Id, out var e) || e;
                    }
                    notice.Parent = crewNet;
                    crewNet.Children.Add(notice);
                }
                else if (document is HDocument hdocument && hdocument.Contents?.Parent is HGroupDocumentResponse response)
                {
                    // Only an HDocument whose contents' parent is a group response goes into a
                    // group. One with null Contents or another parent type falls through to the
                    // root list.
                    var group = GetGroup(response, groups, roots, expanded);
                    hdocument.Parent = group;
                    group.Children.Add(hdocument);
                }
                else
                {
                    if (document is IHGroupItem item)
                    {
                        // Parent is cleared so a root-level item does not keep pointing at a group
                        // from an earlier build.
                        item.Parent = null;
                    }
                    roots.Add(document);
                }
            }

            // Children are added in the order of documentService.Documents, so each group is
            // sorted once all documents are placed.
            foreach (var group in groups.Values)
            {
                SortChildren(group.Children);
            }
            // Groups come before documents, then each set is ordered by SortKeyOf. Keys are
            // zero-padded to 12 digits, so 2 gives "000000000002" and sorts before 10 as
            // "000000000010"; unpadded, "10" would sort before "2". The CrewNet group is appended
            // after sorting, so it is always last.
            var sorted = roots.OrderBy(r => r is HGroup ? 0 : 1).ThenBy(SortKeyOf).ToList();
            if (crewNet != null)
            {
                sorted.Add(crewNet);
            }

            // The list is built on the calling thread, and only the swap and the redraw are posted
            // to the main thread. HTreeData may therefore still hold the old tree right after this
            // method returns.
            Device.BeginInvokeOnMainThread(() =>
            {
                HTreeData = new ObservableCollection<object>(sorted);
                RaiseRequireRedraw();
            });
        }

        /// <summary>Shows the contents of a document in the table, keeping the document open where it is.</summary>
        public void HandleDisplayDocumentSections(IDocument document)
        {
            if (document == null)
            {
                return;
            }
            // The document is set and the section cleared before the table is built, because the
            // table display reads that state and must start at the document's root level.
            var tableState = docunetWebViewService.CurrentTableState;
            tableState.SetDocument(document);
            tableState.CurrentSection = null;
            showingChildSections = false;
            docunetWebViewService.ShowDocuments = false;
            docunetWebViewService.ShowNotices = true;
            // A failure while building the table is logged and swallowed. The library is still
            // hidden and the info fields are still raised afterwards.
            try
            {
                docunetWebViewService.DisplayDocumentSectionsOnTable(false);
                docunetWebViewService.UpdateNoticesAndRevisions();
            }
            catch (Exception e)
            {
                LoggerFacade.LogException(e, "HandleDisplayDocumentSections");
            }
            ShowDocumentLibrary = false;
            RaiseDocumentInfo();
        }

        /// <summary>Makes a section current; a section with children shows them in the table.</summary>
        public void HandleDisplayContentSections(TableContentSection section)
        {
            if (section == null)
            {
                return;
            }
            // The section always becomes current. Only one with children moves the table down a
            // level, and showingChildSections records that for HandleTableBack.
            docunetWebViewService.CurrentTableState.CurrentSection = section;
            if (section.HasChildren)
            {
                showingChildSections = true;
                docunetWebViewService.DisplayDocumentSectionsOnTable(true);
            }
            docunetWebViewService.UpdateActivity(section.Anchor);
            ShowDocumentLibrary = false;
        }

        /// <summary>Marks the document shown in the viewer and asks the page to scroll the tree to it.</summary>
        public void HighlightAndScrollToDocumentInLibrary()
        {
            // The active tab's document is preferred, and the table's document is the fallback.
            // With neither, nothing is highlighted or scrolled.
            var current = positionService.CurrentActiveTab?.CurrentPosition?.GetDocument() ?? CurrentDocument;
            if (current == null)
            {
                return;
            }
            // Each HDocument is given the current code and revision id so it can update its own
            // highlight.
            foreach (var document in documentService.Documents ?? new List<IDocument>())
            {
                if (document is HDocument h)
                {
                    h.NotifyActive(current.Code, current.RevisionId);
                }
            }
            ScrollDocumentEvent?.Invoke(this, current);
        }

        public void NotifyPinVisibility()
        {
            layoutService.NotifyPinIsVisible();
        }

        /// <summary>Brings the view back in line with the state kept by the web view service after start.</summary>
        public void CheckAppMode()
        {
            // Raised unconditionally so a view bound after the state changed still picks it up.
            RaisePropertyChanged(nameof(ShowDocumentLibrary));
            RaisePropertyChanged(nameof(ShowTableSections));
            (IsFilterVisible ? ShowFilters : HideFilters)?.Invoke(this, EventArgs.Empty);
        }

        public void FilterTypeStateChanged(DocumentFilterItem item)
        {
            // The item is not used here; IsListed reads the checked state of every chip from the
            // document service.
            DisplayDocumentsOnTable(new ReloadTableContentsData(false));
        }

        public override void Destroy()
        {
            EventAggregator.GetEvent<StorageServiceInitialisedEvent>().Unsubscribe(HandleStorageServiceInitialised);
            EventAggregator.GetEvent<ReloadTableContentsEvent>().Unsubscribe(DisplayDocumentsOnTable);
            EventAggregator.GetEvent<DisplayDocumentSectionsEvent>().Unsubscribe(HandleDisplayDocumentSections);
            EventAggregator.GetEvent<ScrollToDocumentEvent>().Unsubscribe(HandleScrollToDocument);
            docunetWebViewService.OnShowSectionOnTOC -= DocunetWebViewService_OnShowSectionOnTOC;
            docunetWebViewService.PropertyChanged -= DocunetWebViewService_PropertyChanged;
            layoutService.OnTextSizeChanged -= LayoutService_OnTextSizeChanged;
            tagService.OnSaveTagChanges -= TagService_OnSaveTagChanges;
            documentService.DocumentFilterChanged -= DocumentService_DocumentFilterChanged;
            base.Destroy();
        }

        private bool IsListed(IDocument document)
        {
            // A null document and any document coded BRANDING are never listed, whatever the other
            // filters say.
            if (document == null || "BRANDING".Equals(document.Code))
            {
                return false;
            }
            // Each check below can only exclude a document, so it is listed only if it passes all
            // of them.
            if (DisplayFavourites && !document.Favourite)
            {
                return false;
            }
            // A document with no Response skips the text filter and stays listed.
            if (!string.IsNullOrWhiteSpace(DocumentFilterString) && document.Response != null && document.Response.ViolatesFilter(DocumentFilterString))
            {
                return false;
            }
            var selectedTags = tagService.SelectedTags;
            // While any tag is selected, only HDocuments whose TagList passes CheckIfTagsSelected
            // stay. Every other kind, CrewNet notices included, is dropped.
            if (selectedTags != null && selectedTags.Count > 0
                && !(document is HDocument tagged && tagged.TagList != null && tagService.CheckIfTagsSelected(tagged.TagList.ToArray())))
            {
                return false;
            }
            // The filter chips are tag names (IDocumentService.BuildDocumentFilterList): a checked
            // chip keeps the documents carrying that tag.
            var checkedFilters = (documentService.DocumentFilters ?? new List<DocumentFilterItem>()).Where(f => f.IsChecked).Select(f => f.Name).ToList();
            // A response that is not an HDocumentResponse gives no tags, so that document is
            // dropped whenever any chip is checked. For example, with chips A and B checked, tags
            // {B, C} are kept and {C} is dropped.
            var tags = (document.Response as HDocumentResponse)?.Tags ?? new Tag[0];
            return checkedFilters.Count == 0 || tags.Any(t => checkedFilters.Contains(t.Name));
        }

        /// <summary>
        /// One HGroup per group of the responses (HGroup holds documents only, so nested server
        /// groups are listed side by side, ordered by their chain of sort keys).
        /// </summary>
        private HGroup GetGroup(HGroupDocumentResponse response, Dictionary<long, HGroup> groups, List<object> roots, Dictionary<long, bool> expanded)
        {
            // There is one group per response id, so later documents with the same response join
            // the existing group.
            if (groups.TryGetValue(response.id, out var group))
            {
                return group;
            }
            group = new HGroup { Id = response.id, Name = response.Name };
            group.IsExpanded = !expanded.TryGetValue(group.Id, out var wasExpanded) || wasExpanded;
            groups[response.id] = group;
            // The chain of sort keys becomes one string; for example, [3, 12] gives
            // "000000000003.000000000012".
            groupSortKeys[group] = string.Join(".", response.SortKeyList.Select(k => k.ToString("D12")));
            // Every group is added to the root list, so groups are never nested within one
            // another.
            roots.Add(group);
            return group;
        }

        private void SortChildren(ObservableCollection<IHGroupItem> children)
        {
            // The list is cleared and refilled rather than replaced, because it is the group's own
            // Children instance that the tree holds.
            var sorted = children.OrderBy(SortKeyOf).ToList();
            children.Clear();
            foreach (var child in sorted)
            {
                children.Add(child);
            }
        }

        /// <summary>
        /// A group uses the key stored at creation. Other items use their padded sort-key chain if
        /// they have one, or else the document's table title, or else an empty string.
        /// </summary>
        private string SortKeyOf(object item)
        {
            if (item is HGroup group && groupSortKeys.TryGetValue(group, out var key))
            {
                return key;
            }
            return item is IHGroupItem groupItem && groupItem.SortKeyList != null
                ? string.Join(".", groupItem.SortKeyList.Select(k => k.ToString("D12")))
                : (item as IDocument)?.TableTitle ?? string.Empty;
        }

        private static void RememberExpansion(IEnumerable<object> items, Dictionary<long, bool> expanded)
        {
            foreach (var item in items ?? Enumerable.Empty<object>())
            {
                // Any IGroup has its state recorded, but only HGroup children are walked further.
                if (item is IGroup group)
                {
                    expanded[group.Id] = group.IsExpanded;
                }
                if (item is HGroup hgroup)
                {
                    RememberExpansion(hgroup.Children, expanded);
                }
            }
        }

        private async Task OpenDocument(IDocument document, bool inNewTab)
        {
            if (document == null || busy)
            {
                return;
            }
            busy = true;
            try
            {
                if (inNewTab)
                {
                    // Choosing No returns early; the finally block still clears busy.
                    if (!await pageDialogService.DisplayAlertAsync("New Tab", "Would you like to open this document in a new tab?", "Yes", "No"))
                    {
                        return;
                    }
                    // The table is switched before the position service is called. If that call
                    // throws, the exception is logged and the table still shows the document.
                    HandleDisplayDocumentSections(document);
                    await positionService.UserOpensDocumentInNewTab(document);
                }
                else
                {
                    HandleDisplayDocumentSections(document);
                    await positionService.UserOpensDocument(document);
                }
            }
            catch (Exception e)
            {
                LoggerFacade.LogException(e, "OpenDocument");
            }
            finally
            {
                busy = false;
            }
        }

        private async Task OpenSection(TableContentSection section, bool inNewTab)
        {
            if (section == null || busy)
            {
                return;
            }
            busy = true;
            try
            {
                if (inNewTab)
                {
                    // Opening a section in a new tab leaves the current section and table level
                    // unchanged.
                    if (!await pageDialogService.DisplayAlertAsync("New Tab", "Would you like to open this section in a new tab?", "Yes", "No"))
                    {
                        return;
                    }
                    await OpenSectionInNewTab(section);
                }
                else
                {
                    HandleDisplayContentSections(section);
                    // HandleDisplayContentSections does not change the document, so
                    // CurrentDocument is still the one whose table is shown.
                    await positionService.UserOpensDocumentAtAnchor(CurrentDocument, section.FileName, section.Anchor);
                }
            }
            catch (Exception e)
            {
                LoggerFacade.LogException(e, "OpenSection");
            }
            finally
            {
                busy = false;
            }
        }

        private async Task OpenSectionInNewTab(TableContentSection section)
        {
            // Without a current document there is nothing to anchor the section to, so nothing
            // opens.
            if (section != null && CurrentDocument != null)
            {
                await positionService.UserOpensDocumentAtAnchorInNewTab(CurrentDocument, section.FileName, section.Anchor);
            }
        }

        private async Task OpenNotice(TabData notice, bool inNewTab)
        {
            // Notices do not use the busy flag, so repeated taps here are not suppressed.
            if (notice == null || CurrentDocument == null)
            {
                return;
            }
            try
            {
                if (inNewTab)
                {
                    if (await pageDialogService.DisplayAlertAsync("New Tab", "Would you like to open this item in a new tab?", "Yes", "No"))
                    {
                        await positionService.UserOpensLinkInNewTab(CurrentDocument, notice);
                    }
                }
                else
                {
                    await positionService.UserFollowsLink(CurrentDocument, notice.LinkFileName, notice.LinkId);
                }
            }
            catch (Exception e)
            {
                LoggerFacade.LogException(e, "OpenNotice");
            }
        }

        private void ToggleFavourite(IDocument document)
        {
            if (document == null)
            {
                return;
            }
            // The flag is flipped in memory first. Only HDocument and CrewNetDocument are saved,
            // each through its own SaveDocument overload, and other kinds change in memory only.
            document.Favourite = !document.Favourite;
            if (document is HDocument hdocument)
            {
                documentService.SaveDocument(hdocument);
            }
            else if (document is CrewNetDocument notice)
            {
                documentService.SaveDocument(notice);
            }
            // Outside favourites mode the document stays listed either way, so the tree is rebuilt
            // only while favourites are shown.
            if (DisplayFavourites)
            {
                DisplayDocumentsOnTable(new ReloadTableContentsData(false));
            }
        }

        /// <summary>
        /// Goes one level up: from child sections to the level of their parent, then to the root
        /// sections (already listed when the current section is a root one), then back to the library.
        /// </summary>
        private void HandleTableBack()
        {
            var tableState = docunetWebViewService.CurrentTableState;
            // Each press undoes one step, checked in this order. For example: a document is
            // opened, then a section with children is tapped. The first back returns to the
            // document's sections, the next goes to the root sections if the state has a parent
            // for the section, and the next shows the library.
            if (docunetWebViewService.ShowDocuments)
            {
                docunetWebViewService.HandleNoticesAndRevisions("Document");
            }
            else if (showingChildSections && tableState.HasSection)
            {
                showingChildSections = false;
                docunetWebViewService.DisplayDocumentSectionsOnTable(false);
            }
            else if (tableState.HasParentForSection)
            {
                tableState.CurrentSection = null;
                docunetWebViewService.DisplayRootDocumentSectionsOnTable(false);
            }
            else
            {
                ShowDocumentLibrary = true;
                HighlightAndScrollToDocumentInLibrary();
            }
        }

        private void DocumentService_DocumentFilterChanged(object sender, EventArgs e)
        {
            // DocumentFilters returns a new list on each read, so raising this makes bindings pull
            // a fresh copy.
            RaisePropertyChanged(nameof(DocumentFilters));
        }

        private void TagService_OnSaveTagChanges(object sender, EventArgs e)
        {
            // A tag change can alter both the tag list and which documents pass IsListed, so both
            // are refreshed.
            RaisePropertyChanged(nameof(Tags));
            DisplayDocumentsOnTable(new ReloadTableContentsData(false));
        }

        private void HandleStorageServiceInitialised()
        {
            storageServiceInitialised = true;
            RaisePropertyChanged(nameof(StorageServiceInitialised));
        }

        private void HandleScrollToDocument(IDocument document)
        {
            ScrollDocumentEvent?.Invoke(this, document);
        }

        private void DocunetWebViewService_OnShowSectionOnTOC(object sender, ShowSectionArgs e)
        {
            // The event is re-raised with this view model as the sender, for the page to handle.
            onShowSectionOnTOC?.Invoke(this, e);
        }

        private void DocunetWebViewService_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(IDocunetWebViewService.ShowDocumentLibrary):
                    RaisePropertyChanged(nameof(ShowDocumentLibrary));
                    RaisePropertyChanged(nameof(ShowTableSections));
                    break;
                case nameof(IDocunetWebViewService.ShowNotices):
                    RaisePropertyChanged(nameof(ShowNotices));
                    break;
                case nameof(IDocunetWebViewService.CurrentTableState):
                    // A new table state can mean a different document, so the info popup fields
                    // are refreshed.
                    RaiseDocumentInfo();
                    break;
            }
        }

        private void LayoutService_OnTextSizeChanged(object sender, double e)
        {
            // The new factor is stored, bindings are notified, and the tree is asked to redraw at
            // the new size.
            TextScaleFactor = e;
            RaisePropertyChanged(nameof(TextScaleFactor));
            RaiseRequireRedraw();
        }

        private void RaiseDocumentInfo()
        {
            // All five info fields derive from CurrentDocument, so they are raised together
            // whenever it may have changed.
            RaisePropertyChanged(nameof(DocumentTitle));
            RaisePropertyChanged(nameof(RevisionInfo));
            RaisePropertyChanged(nameof(Code));
            RaisePropertyChanged(nameof(UpdateReason));
            RaisePropertyChanged(nameof(Tag));
        }
    }
}
