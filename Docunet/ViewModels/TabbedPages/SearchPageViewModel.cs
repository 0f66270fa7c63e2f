/*
 * Backs the search tab by relaying search text, filter and results to the shared web view service,
 * and turning list taps, long presses and swipes into document navigation. It also steps forward
 * and back through highlighted hits, crossing into the neighbouring search result when a page runs
 * out. Hold and tap handlers share the searchResultHeldActivated flag so a long press is not also
 * handled as a tap. Two one-permit semaphores serialize result selection and highlight stepping.
 * Service property changes and layout changes mostly just re-raise ShowSearchButtons, so bindings
 * re-read it.
 */
using Docunet.Events;
using Docunet.Events.Table;
using Docunet.Internal;
using Docunet.Model;
using Docunet.Services;
using Docunet.Services.Extras;
using Docunet.Services.Wrappers;
using Prism.Commands;
using Prism.Events;
using Prism.Logging;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using Dordetro.Core.Services.Interfaces;
using Xamarin.Essentials;
using Xamarin.Forms;
using Docunet.Views;
using IAppService = Docunet.Services.IAppService;

namespace Docunet.ViewModels.TabbedPages
{
    /// <summary>
    /// Implements IIconChange so the tab bar can swap between the selected and unselected search
    /// icon.
    /// </summary>
    public class SearchPageViewModel : ViewModelBase, IIconChange
    {
        private readonly IDocunetManualService docunetManualService;
        private readonly ITokenService tokenService;
        private readonly ISearchService searchService;
        private readonly IJavascriptControllerService javascriptController;
        private readonly ICurrentDocumentPositionService positionService;
        private readonly IDocunetWebViewService docunetWebViewService;
        private readonly IPageDialogService pageDialogService;
        private readonly IUserService userService;
        private readonly ILayoutService layoutService;

        /// <summary>
        /// Set by the hold handler; the next tap is consumed once by HandleSearchItemSelected,
        /// which clears it instead of navigating.
        /// </summary>
        private bool searchResultHeldActivated = false;
        private bool isSelected = false;
        private bool showSearchButtons = false;

        #region Semephore
        /// <summary>
        /// One permit shared by the next and previous highlight handlers, so only one stepping pass
        /// runs at a time; each waits up to two seconds, then logs and gives up.
        /// </summary>
        private readonly SemaphoreSlim flowControl = new SemaphoreSlim(1);
        #endregion
        /// <summary>
        /// One permit guarding tap selection; a tap that cannot acquire it within five seconds is
        /// dropped without any message.
        /// </summary>
        private readonly SemaphoreSlim searchSelectionControl = new SemaphoreSlim(1);

        public SearchPageViewModel(
            INavigationService navigationService,
            IEventAggregator eventAggregator,
            ILoggingService loggingService,
            IDocunetWebViewService docunetWebViewService,
            IDocunetManualService docunetManualService,
            ITokenService tokenService,
            ISearchService searchService,
            IJavascriptControllerService javascriptController,
            IPageDialogService pageDialogService,
            IUserService userService,
            IAppService appService,
            ILayoutService layoutService,
            ICurrentDocumentPositionService currentDocumentPositionService
        ) : base(navigationService, appService, loggingService, eventAggregator)
        {
            this.docunetWebViewService = docunetWebViewService;
            this.docunetManualService = docunetManualService;
            this.tokenService = tokenService;
            this.searchService = searchService;
            this.javascriptController = javascriptController;
            this.pageDialogService = pageDialogService;
            this.userService = userService;
            this.layoutService = layoutService;
            positionService = currentDocumentPositionService;

            // These aggregator events drive the same stepping and refresh logic as the commands,
            // so other views can trigger them.
            EventAggregator.GetEvent<NextHighlightSearchEvent>().Subscribe(HandleNextSearchHighlightEvent);
            EventAggregator.GetEvent<PreviousHighlightSearchEvent>().Subscribe(HandlePreviousSearchHighlightEvent);
            EventAggregator.GetEvent<HandleNightModeChangedEvent>().Subscribe(HandleNightModeChanged);

            SearchItemSelectedCommand = new DelegateCommand<MarshalledSearchResult>(async param => await HandleSearchItemSelected(param));

            SearchItemHeldCommand = new DelegateCommand<MarshalledSearchResult>(HandleSearchItemHeld);

            SearchItemSwipedCommand = new DelegateCommand<MarshalledSearchResult>(HandleSearchItemSwiped);

            OnNextSearchHighlightCommand = new DelegateCommand(async () => await HandleNextSearchHighlight());

            OnPreviousSearchHighlightCommand = new DelegateCommand(async () => await HandlePreviousSearchHighlight());

            // Buttons are hidden for the duration of the search and shown again only when there
            // are results and one is selected. Afterwards the results property is re-raised so the
            // list re-reads the collection exposed by the service.
            PerformSearchCommand = new DelegateCommand(async () =>
            {
                ShowSearchButtons = false;
                await docunetWebViewService.PerformSearch();
                if(docunetWebViewService.SearchResults.HasSearchResults && docunetWebViewService.SearchResults.SelectedTableItem != null)
                {
                    ShowSearchButtons = true;
                }
                RaisePropertyChanged(nameof(FlattenedSearchResultsData));
            });

            // Subscriptions to long-lived services; most handlers below only re-raise
            // ShowSearchButtons so bound visibility is recalculated.
            positionService.TabActivated += PositionService_TabActivated;
            positionService.DocumentChanged += PositionService_DocumentChanged;
            docunetWebViewService.PropertyChanged += DocunetWebViewService_PropertyChanged;
            layoutService.PropertyChanged += LayoutService_PropertyChanged;
            layoutService.OnTextSizeChanged += LayoutService_OnTextSizeChanged;
            
        }

        public event EventHandler ResetSwipe;
        /// <summary>
        /// Loaded once and shared by every instance of the view model.
        /// </summary>
        private static readonly ImageSource OenInNewTabImageSource = StaticMethods.GetImagePath("openinnewtab.png");

        public ImageSource OpenInNewTabImage => OenInNewTabImageSource;

        public bool IsSelected
        {
            get => isSelected;

            set
            {
                // CurrentIcon is derived from IsSelected and has no setter, so its change must be
                // raised by hand here.
                SetProperty(ref isSelected, value);
                RaisePropertyChanged(nameof(CurrentIcon));
            }
        }

        /// <summary>
        /// Pass-through to the service with no change notification raised from this class.
        /// </summary>
        public int SelectedFilter { get => docunetWebViewService.SelectedFilter; set => docunetWebViewService.SelectedFilter = value; }

        public string CurrentIcon =>
            IsSelected
            ? "ic_action_search_selected.png"
            : "ic_action_search.png";

        public bool ShowSearchButtons { get => showSearchButtons; private set { SetProperty(ref showSearchButtons, value); } }

        /// <summary>
        /// False when no document is open; otherwise compares the document code with "BRANDING"
        /// using exact, case-sensitive string equality.
        /// </summary>
        public bool IsBranding => docunetWebViewService.CurrentTableState.CurrentDocument?.Code.Equals("BRANDING") ?? false;
        public bool IsDocument => docunetWebViewService.CurrentTableState.CurrentDocument != null;
        public bool IsDocumentSectionSelected => docunetWebViewService.CurrentTableState.CurrentSection != null;
        public bool HasSearchResults => docunetWebViewService.SearchResults.HasSearchResults;

        public string DocumentSearchString { get => docunetWebViewService.DocumentSearchString; set => docunetWebViewService.DocumentSearchString = value; }

        /// <summary>
        /// Read from SearchResults, whereas SelectedFilter reads and writes the filter on the
        /// service itself.
        /// </summary>
        public int CurrentSearchFilter => docunetWebViewService.SearchResults.SelectedFilter;

        public ObservableCollection<MarshalledSearchResult> FlattenedSearchResultsData => docunetWebViewService.SearchResults.FlattenedSearchResultsData;

        private bool showNoResultsMessage = true;

        public bool ShowNoResultsMessage
        {
            get => showNoResultsMessage;

            set => SetProperty(ref showNoResultsMessage, value);
        }

        public DelegateCommand<MarshalledSearchResult> SearchItemSelectedCommand { get; set; }

        public DelegateCommand<MarshalledSearchResult> SearchItemHeldCommand { get; set; }

        public DelegateCommand<MarshalledSearchResult> SearchItemSwipedCommand { get; set; }

        public DelegateCommand OnNextSearchHighlightCommand { get; set; }

        public DelegateCommand OnPreviousSearchHighlightCommand { get; set; }

        public DelegateCommand PerformSearchCommand { get; set; }

        public ILayoutService LayoutService => layoutService;
        public IDocunetWebViewService DocunetWebViewService => docunetWebViewService;
        
        public Task PerformSearch()
        {
            return docunetWebViewService.PerformSearch();
        }

        /// <summary>
        /// Returns -1 when the result is not in the flattened list.
        /// </summary>
        public int GetSearchResultIndex(MarshalledSearchResult result)
        {
            return docunetWebViewService.SearchResults.FlattenedSearchResultsData.IndexOf(result);
        }
        public async Task SearchMoreSelected(MarshalledSearchResult result)
        {
            await docunetWebViewService.HandleSearchMoreSelected(result);
        }
        public async Task SearchLessSelected(MarshalledSearchResult result)
        {
            await docunetWebViewService.HandleSearchLessSelected(result);
        }

        /// <summary>
        /// Stores the new scale, notifies bindings, then asks the base class to redraw.
        /// </summary>
        private void LayoutService_OnTextSizeChanged(object sender, double e)
        {
            TextScaleFactor = e;
            RaisePropertyChanged(nameof(TextScaleFactor));
            RaiseRequireRedraw();
        }

        /// <summary>
        /// A change of the selected item recolors search entries through UpdateSearchColorEvent,
        /// passing the item even when it is null. The buttons are visible only while an item is
        /// selected. The other listed properties only cause ShowSearchButtons to be re-read.
        /// </summary>
        private void DocunetWebViewService_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch(e.PropertyName)
            {
                case nameof(docunetWebViewService.SelectedTableItem):
                    EventAggregator.GetEvent<UpdateSearchColorEvent>().Publish(docunetWebViewService.SearchResults.SelectedTableItem);
                    ShowSearchButtons = docunetWebViewService.SearchResults.SelectedTableItem != null;
                    break;
                case nameof(docunetWebViewService.IsMasterPresented):
                case nameof(docunetWebViewService.IsSearchActive):
                case nameof(docunetWebViewService.SearchInProgress):
                    RaisePropertyChanged(nameof(ShowSearchButtons));
                    break;
            }
        }

        private void LayoutService_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Pinning changes layout, so the button visibility binding is refreshed.
                case nameof(layoutService.IsPinned):
                    RaisePropertyChanged(nameof(ShowSearchButtons));
                    break;
            }
        }

        private void PositionService_TabActivated(object sender, TabEventArgs args) => RaisePropertyChanged(nameof(ShowSearchButtons));
        /// <summary>
        /// Re-runs the search against the newly opened document only while the table of contents is
        /// active and the filter value is below 2. The returned task is not awaited, so the handler
        /// returns before the search completes.
        /// </summary>
        private void PositionService_DocumentChanged(object sender, DocumentChangedArgs e)
        {
            if(docunetWebViewService.IsTableContentsActive)
            {
                if(SelectedFilter < 2)
                {
                    docunetWebViewService.PerformSearch(e.Document);
                }
            }
        }

        /// <summary>
        /// Navigates the current tab to a tapped result, logging the item title and the elapsed
        /// seconds. Elapsed time is measured from before the semaphore wait, so it includes any
        /// time spent waiting.
        /// </summary>
        private async Task HandleSearchItemSelected(MarshalledSearchResult searchResult)
        {
            var timeStart = DateTime.Now;

            // A long press is followed by a tap event; when the flag is set, that tap only flips
            // the flag back to false and does nothing else.
            if (searchResultHeldActivated)
            {
                searchResultHeldActivated = !searchResultHeldActivated;
                return;
            }

            var controlAquired = await searchSelectionControl.WaitAsync(TimeSpan.FromMilliseconds(5000));

            if (controlAquired)
            {
                try
                {
                    LoggerFacade.LogWithExtra("Search Item Selected", new System.Collections.Generic.Dictionary<string, string>() { { "item", searchResult.Title } });
                    // Opens the result in the currently active tab; the hold and swipe handlers
                    // use the overload without a tab argument instead.
                    await docunetWebViewService.SearchItemSelected(searchResult, positionService.CurrentActiveTab, false);


                    // Published after navigation so listeners can refresh their filter state.
                    EventAggregator.GetEvent<SearchFilterEvent>().Publish();

                    LoggerFacade.LogWithExtra("Search Item Loaded", new System.Collections.Generic.Dictionary<string, string>() { { "item", searchResult.Title }, { "time", DateTime.Now.Subtract(timeStart).TotalSeconds.ToString() } });
                }
                finally
                {
                    // Released in finally so an exception during selection does not block all
                    // later taps.
                    searchSelectionControl.Release();
                }
            }
        }

        /// <summary>
        /// async void because it is bound directly to a command. The flag is set before the dialog
        /// so the tap that follows the long press is ignored. On "Yes" the flag stays set, so the
        /// next tap is consumed as well; on "No" it is cleared.
        /// </summary>
        private async void HandleSearchItemHeld(MarshalledSearchResult searchResult)
        {
            searchResultHeldActivated = true;

            var add = await pageDialogService.DisplayAlertAsync("New Tab", "Would you like to open this search result in a new tab?", "Yes", "No");

            if (add)
            {
                await docunetWebViewService.SearchItemSelected(searchResult);

                EventAggregator.GetEvent<SearchFilterEvent>().Publish();

            }
            else
            {
                searchResultHeldActivated = false;
            }
        }

        /// <summary>
        /// Raises ResetSwipe so the view can restore the swiped row, then opens the result the same
        /// way as a confirmed hold and clears the held flag.
        /// </summary>
        private async void HandleSearchItemSwiped(MarshalledSearchResult searchResult)
        {
            ResetSwipe(this, new EventArgs());
            await docunetWebViewService.SearchItemSelected(searchResult);
            EventAggregator.GetEvent<SearchFilterEvent>().Publish();
            searchResultHeldActivated = false;
        }

        /// <summary>
        /// Aggregator subscriptions need a void handler, so this wraps the task-returning method.
        /// </summary>
        private async void HandleNextSearchHighlightEvent()
        {
            await HandleNextSearchHighlight();
        }

        /// <summary>
        /// Asks the page script for the current highlight index and the highlight count on the
        /// selected result's page. It scrolls to the next index or, past the last one, moves to the
        /// next search result and starts at index 0. Example: index "1" with count "3" gives 2,
        /// which stays on the page; index "2" with count "3" gives 3 &gt;= 3, so the page changes.
        /// Unparsable strings count as 0, so a count of 0 always moves to the next result.
        /// </summary>
        private async Task HandleNextSearchHighlight()
        {
            LoggerFacade.Log("Search Next", Prism.Logging.Category.Debug, Priority.High);

            var controlAquired = await flowControl.WaitAsync(TimeSpan.FromMilliseconds(2000));

            if (controlAquired)
            {
                var searchResult = docunetWebViewService.SearchResults.SelectedTableItem;
                if (searchResult != null)
                {
                    var searchIndex = await javascriptController.GetSearchIndex();
                    LoggerFacade.LogWithExtra("Current Search Index", new System.Collections.Generic.Dictionary<string, string> { { "searchIndex", searchIndex } });

                    var pageSequence = searchResult.PageSequence;

                    var searchIndexesOnPage = await javascriptController.GetSearchHighlightCount(pageSequence);
                    LoggerFacade.LogWithExtra("Current Search Indexes On Page", new System.Collections.Generic.Dictionary<string, string> { { "searchIndex", searchIndexesOnPage } });

                    var newSearchIndex = Int32.TryParse(searchIndex, out var _index) ? _index : 0;
                    var searchIndexCountOnPage = Int32.TryParse(searchIndexesOnPage, out var index) ? index : 0;
                    var nextIndex = newSearchIndex + 1;

                    if (nextIndex >= searchIndexCountOnPage)
                    {
                        LoggerFacade.Log("Moving page for search", Prism.Logging.Category.Debug, Priority.Medium);

                        // A null return means the current document has no later result, so the
                        // user is told and stepping stops.
                        var nextPage = docunetWebViewService.SearchResults.GetNextSearchResult();

                        if (nextPage == null)
                        {
                            LoggerFacade.Log("No next page for search", Prism.Logging.Category.Debug, Priority.Medium);
                            await pageDialogService.DisplayAlertAsync("Search", "No more results for current document", "Dismiss");
                            // The release at the end of the method is skipped by this early
                            // return, so the permit is given back here.
                            flowControl.Release();
                            return;
                        }
                        // When the service does not report a file switch, the result is loaded
                        // explicitly into the active tab. For PDFs, maximize-on-scroll is switched
                        // off before the load.
                        var switchedFile = await docunetWebViewService.HandleNextSearchSelectionAsync(nextPage);

                        if (!switchedFile)
                        {
                            LoggerFacade.Log("next page not loaded", Prism.Logging.Category.Debug, Priority.Medium);

                            if (nextPage.ReferencedDocument.IsPdf)
                            {
                                docunetWebViewService.ToggleMaximizeOnScroll = global::Docunet.Services.DocunetWebViewService.ToggleMax.False;
                            }
                            await docunetWebViewService.SearchItemSelected(nextPage, positionService.CurrentActiveTab, true);

                        }

                        // The new page starts at its first highlight, and the page sequence is
                        // updated so the scroll targets the new page.
                        nextIndex = 0;
                        pageSequence = nextPage.PageSequence;
                        // Publishes the new selected index so the results list can scroll to the
                        // matching row.
                        EventAggregator.GetEvent<ScrollToSearchResultEvent>().Publish(docunetWebViewService.SearchResults.GetSelectedItemIndex);
                    }

                    var indexString = nextIndex.ToString();

                    var scrollInfo = new ScrollHighlight() { Index = indexString, PageSequence = pageSequence };
                    // Maximize-on-scroll is set to False right before every highlight scroll,
                    // whether or not the page changed.
                    docunetWebViewService.ToggleMaximizeOnScroll = global::Docunet.Services.DocunetWebViewService.ToggleMax.False;
                    await javascriptController.ScrollToAndHighlightChunkSearchLocation(scrollInfo);
                }

                LoggerFacade.Log("Search Next Completed", Prism.Logging.Category.Debug, Priority.High);
                // Released only on the acquired path; a timed-out wait never took the permit.
                flowControl.Release();
            }
            else
            {
                LoggerFacade.Log("Failed to aquire Mutex", Prism.Logging.Category.Debug, Priority.Medium);
            }
        }

        private async void HandlePreviousSearchHighlightEvent()
        {
            await HandlePreviousSearchHighlight();
        }

        /// <summary>
        /// Mirrors the next-step logic but needs no highlight count. Stepping below index 0 moves
        /// to the previous search result and passes "last" to the script instead of a number.
        /// Example: index "3" scrolls to "2", while index "0" (or an unparsable value) gives -1,
        /// which switches page and requests "last".
        /// </summary>
        private async Task HandlePreviousSearchHighlight()
        {
            LoggerFacade.Log("Search Previous", Prism.Logging.Category.Debug, Priority.High);

            var controlAquired = await flowControl.WaitAsync(TimeSpan.FromMilliseconds(2000));

            if (controlAquired)
            {
                var searchResult = docunetWebViewService.SearchResults.SelectedTableItem;
                if (searchResult != null)
                {
                    var searchIndex = await javascriptController.GetSearchIndex();
                    LoggerFacade.LogWithExtra("Current Search Index", new System.Collections.Generic.Dictionary<string, string> { { "searchIndex", searchIndex } });

                    var newSearchIndex = Int32.TryParse(searchIndex, out var _index) ? _index : 0;
                    var pageSequence = searchResult.PageSequence;

                    var previousIndex = newSearchIndex - 1;

                    if (previousIndex < 0)
                    {
                        var previousPage = docunetWebViewService.SearchResults.GetPreviousSearchResult();

                        if (previousPage == null)
                        {
                            await pageDialogService.DisplayAlertAsync("Search", "No more results for current document", "Dismiss");
                            // Released here because the early return skips the release at the end.
                            flowControl.Release();
                            return;
                        }

                        // Same load path as the next step: load explicitly into the active tab
                        // when the service reports no file switch.
                        var switchedFile = await docunetWebViewService.HandleNextSearchSelectionAsync(previousPage);

                        if (!switchedFile)
                        {
                            if (previousPage.ReferencedDocument.IsPdf)
                            {
                                docunetWebViewService.ToggleMaximizeOnScroll = global::Docunet.Services.DocunetWebViewService.ToggleMax.False;
                            }
                            await docunetWebViewService.SearchItemSelected(previousPage, positionService.CurrentActiveTab, true);

                        }

                        pageSequence = previousPage.PageSequence;
                        EventAggregator.GetEvent<ScrollToSearchResultEvent>().Publish(docunetWebViewService.SearchResults.GetSelectedItemIndex);
                    }

                    // previousIndex is not reset after a page change, so "last" is sent exactly
                    // when the page changed.
                    var indexString = previousIndex < 0 ? "last" : previousIndex.ToString();

                    var scrollInfo = new ScrollHighlight() { Index = indexString, PageSequence = pageSequence };
                    docunetWebViewService.ToggleMaximizeOnScroll = global::Docunet.Services.DocunetWebViewService.ToggleMax.False;

                    await javascriptController.ScrollToAndHighlightChunkSearchLocation(scrollInfo);
                }

                flowControl.Release();
            }
            else
            {
                LoggerFacade.Log("Failed to aquire Mutex", Prism.Logging.Category.Debug, Priority.Medium);
            }
        }

        /// <summary>
        /// Ignores the toggle value and asks every listed result to re-raise its active state so
        /// item colors are re-evaluated; nothing happens when the service has no collection.
        /// </summary>
        private void HandleNightModeChanged(bool toggled)
        {
            if (docunetWebViewService.SearchResults.FlattenedSearchResultsData != null)
            {
                foreach (var searchItem in docunetWebViewService.SearchResults.FlattenedSearchResultsData)
                {
                    searchItem.NotifyActive();
                }
            }
        }
    }
}
