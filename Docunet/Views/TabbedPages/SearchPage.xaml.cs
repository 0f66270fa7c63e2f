/*
 * Code-behind for the search results page. The constructor hooks the view model's redraw and
 * swipe-reset events and three event-aggregator events, and Destroy unhooks the same handlers
 * before tearing down the view model. The results list is grouped and sorted by TableSortKey. Each
 * time the page appears it adjusts top padding, sets the filter button group and starts a search
 * if there are no results yet. Scroll requests and UI refreshes are pushed onto the main thread,
 * and item appearing and disappearing events track which results are on screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Docunet.Behaviours;
using Docunet.Services.Extras;
using Docunet.ViewModels.TabbedPages;

using Prism.Events;
using Prism.Navigation;

using Syncfusion.DataSource;
using Syncfusion.DataSource.Extensions;
using Syncfusion.ListView.XForms;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

using ScrollToPosition = Syncfusion.ListView.XForms.ScrollToPosition;

namespace Docunet.Views.TabbedPages
{
    /// <summary>
    /// Provides the contents of the Search Results page; this page displays the results of a search
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchPage : IActiveAware, IDestructible
    {
        /// <summary>
        /// Backing field for IsActive; the setter raises IsActiveChanged only when the value
        /// actually changes.
        /// </summary>
        private bool isActive;
        /// <summary>
        /// A list containing the most recent set of search results that are still in view
        /// </summary>
        private readonly List<MarshalledSearchResult> searchItemsInView = new List<MarshalledSearchResult>();

        /// <summary>
        /// Creates a new instance of <see cref="SearchPage"/>
        /// </summary>
        public SearchPage()
        {
            InitializeComponent();

            // These handlers are removed in Destroy, so any event added here needs a matching
            // removal there.
            SearchPageViewModel.RequestRedraw += SearchPageViewModel_RequestRedraw;
            SearchPageViewModel.ResetSwipe += SearchPageViewModel_ResetSwipe;

            if (Device.RuntimePlatform == Device.UWP)
            {
                Title = "Search";
            }

            // Grouping, sorting and the aggregator subscriptions below need the view model; if
            // BindingContext is not a SearchPageViewModel, the constructor stops here.
            if (SearchPageViewModel == null)
                return;

            // Descriptors are added only when no group descriptor exists yet, so grouping and
            // sorting are never duplicated.
            if (SearchResultsData.DataSource.GroupDescriptors.Count < 1)
            {
                SearchResultsData.DataSource.GroupDescriptors.Add(new GroupDescriptor
                {
                    PropertyName = nameof(MarshalledSearchResult.TableSortKey)
                });
                // Sorting on the same key as the grouping, with the custom comparer, sets the
                // order of the groups and of the rows within them.
                SearchResultsData.DataSource.SortDescriptors.Add(new SortDescriptor
                {
                    PropertyName = nameof(MarshalledSearchResult.TableSortKey),
                    Comparer     = new SortComparer()
                });
            }

            // subscribe to events
            SearchPageViewModel.EventAggregator.GetEvent<Events.Table.ScrollToSearchResultEvent>().Subscribe(HandleScrollEvent);
            SearchPageViewModel.EventAggregator.GetEvent<Events.SearchFilterEvent>().Subscribe(HandleSearchFilterEvent);
            SearchPageViewModel.EventAggregator.GetEvent<Events.Table.CentreSearchResultEvent>().Subscribe(HandleCentreEvent);
        }

        /// <inheritdoc />
        public event EventHandler IsActiveChanged;

        /// <inheritdoc />
        public bool IsActive
        {
            get => isActive;
            set
            {
                if (isActive != value)
                {
                    isActive = value;
                    IsActiveChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Read from BindingContext on every access, so it returns null once Destroy has cleared
        /// the context or if the context is some other type.
        /// </summary>
        internal SearchPageViewModel SearchPageViewModel => BindingContext as SearchPageViewModel;

        /// <inheritdoc />
        public void Destroy()
        {
            // Unsubscribing must happen before BindingContext is cleared, because
            // SearchPageViewModel reads the binding context.
            SearchPageViewModel.RequestRedraw -= SearchPageViewModel_RequestRedraw;
            SearchPageViewModel.ResetSwipe -= SearchPageViewModel_ResetSwipe;
            SearchPageViewModel.EventAggregator.GetEvent<Events.Table.ScrollToSearchResultEvent>().Unsubscribe(HandleScrollEvent);
            SearchPageViewModel.EventAggregator.GetEvent<Events.SearchFilterEvent>().Unsubscribe(HandleSearchFilterEvent);
            SearchPageViewModel.EventAggregator.GetEvent<Events.Table.CentreSearchResultEvent>().Unsubscribe(HandleCentreEvent);

            // detach the previous viewmodel if a destroy function exists
            if (BindingContext is IDestructible destructible) destructible.Destroy();
            // After this, SearchPageViewModel returns null.
            BindingContext = null;
        }

        /// <inheritdoc />
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // When the shared view-model flag is set, the grid is pushed down by HeightToPad at
            // the top only.
            if (ViewModels.ViewModelBase.OverideTopPadding)
            {
                SearchGrid.Padding = new Thickness(0, ViewModels.ViewModelBase.HeightToPad, 0, 0);
            }

            // The button group is set before any search starts; PerformSearch only searches when
            // the view model has no results.
            SetSearchButtonGroup();
            PerformSearch();
        }

        //stops users accidentally backing out when they push the back button quickly
        protected override bool OnBackButtonPressed()
        {
            return false;
        }

        private void SetSearchButtonGroup()
        {
            // Nothing changes unless both the view model and the button group are available.
            if (SearchPageViewModel == null || SearchSelectButtonGroup == null)
                return;

            var isDocument        = SearchPageViewModel.IsDocument;
            var isBranding        = SearchPageViewModel.IsBranding;
            var hasSearchResult   = SearchPageViewModel.HasSearchResults;
            var searchFilterIndex = SearchPageViewModel.CurrentSearchFilter;

            // document
            if (isDocument)
            {
                // branding
                if (isBranding)
                {
                    // Branding searches fix the group at index 2 and pass false to
                    // EnableCurrentAndGroup.
                    SearchSelectButtonGroup.FilterGroup(2);
                    SearchSelectButtonGroup.EnableCurrentAndGroup(false);
                }
                else // site
                {
                    // Site searches restore the view model's current filter when results exist and
                    // fall back to index 0 otherwise; when IsDocument is false the buttons are
                    // left unchanged.
                    if (hasSearchResult)
                    {
                        SearchSelectButtonGroup.FilterGroup(searchFilterIndex);
                    }
                    else
                    {
                        SearchSelectButtonGroup.FilterGroup(0);
                    }

                    SearchSelectButtonGroup.EnableCurrentAndGroup(true);
                }
            }
        }

        private async void SearchPageViewModel_ResetSwipe(object sender, EventArgs e)
        {
            // The event may be raised off the UI thread, so the swipe reset and list refresh are
            // marshalled to the main thread and awaited.
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                SearchResultsData.ResetSwipe(false);
                SearchResultsData.RefreshListViewItem(-1, -1, false);
            });
        }

        private async void SearchPageViewModel_RequestRedraw(object sender, EventArgs e)
        {
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                // Forces the list to lay out again on the main thread.
                SearchResultsData.ForceLayout();
            });
        }

        private void HandleSearchFilterEvent()
        {
            if (SearchPageViewModel == null)
                return;

            // The buttons are only updated while this tab is selected; otherwise OnAppearing sets
            // them when the page is next shown.
            if (SearchPageViewModel.IsSelected)
                SetSearchButtonGroup();
        }

        /// <summary>
        /// Performs a search if the result set is empty
        /// The search is performed when navigating to this page as a safeguard
        /// </summary>
        private void PerformSearch()
        {
            // The search task is started but not awaited, so appearing is not blocked while
            // results load.
            var noResults = SearchPageViewModel.HasSearchResults == false;

            if (noResults)
            {
                // ReSharper disable once UnusedVariable - required for static analysis
                var doNotWait = SearchPageViewModel.PerformSearch();
            }
        }

        /// <summary>
        /// Called when the 'more' widget is selected
        /// </summary>
        private async void OnMoreItemSelected(object sender, EventArgs e)
        {
            var result = ((View)sender).BindingContext as MarshalledSearchResult;
            // The index is read before SearchMoreSelected runs, so it refers to the row's position
            // before more rows are loaded.
            var currentIndex = SearchPageViewModel.GetSearchResultIndex(result);
            await SearchPageViewModel.SearchMoreSelected(result);

            var groups = SearchResultsData.DataSource.DisplayItems.OfType<GroupResult>();
            // Finds the group header whose key string matches the result's TableSortKey.
            var group  = groups.Where(g => g.Key.ToString() == result.TableSortKey).FirstOrDefault();
            var g_i    = groups.IndexOf(group);

            // Each group header takes a row in the list. For a result at index 5 in the third
            // group (g_i = 2), the target row is 5 + 2 + 1 = 8, which counts the two earlier
            // headers plus its own. If no group matches, IndexOf gives -1 and the index stays at
            // currentIndex.
            var index = currentIndex + g_i + 1;
            SearchResultsData?.LayoutManager?.ScrollToRowIndex(index, ScrollToPosition.Start, true);
        }

        /// <summary>
        /// Called when the 'less' widget is selected
        /// </summary>
        private async void OnLessItemSelected(object sender, EventArgs e)
        {
            var result = ((View)sender).BindingContext as MarshalledSearchResult;
            // Unlike the 'more' handler, this does not scroll afterwards.
            await SearchPageViewModel.SearchLessSelected(result);
        }

        /// <summary>
        /// Handles a <see cref="Events.Table.ScrollToSearchResultEvent"/>
        /// </summary>
        private void HandleScrollEvent(int index)
        {
            // Aggregator events may arrive off the UI thread, so the scroll is queued on the main
            // thread and puts the row at the top.
            Device.BeginInvokeOnMainThread(() => SearchResultsData?.LayoutManager?.ScrollToRowIndex(index, ScrollToPosition.Start));
        }

        /// <summary>
        /// Handles a <see cref="Events.Table.CentreSearchResultEvent"/>
        /// </summary>
        private void HandleCentreEvent(int index)
        {
            // Same as HandleScrollEvent but uses the layout manager's default scroll position.
            Device.BeginInvokeOnMainThread(() => SearchResultsData?.LayoutManager?.ScrollToRowIndex(index));
        }

        /// <summary>
        /// Adds a search result to the collection of search results currently in view
        /// </summary>
        private void OnSearchItemAppearing(object sender, ItemAppearingEventArgs e)
        {
            if (e.ItemData is MarshalledSearchResult item)
            {
                // Uses List.Add, so an item that appears twice is stored twice.
                searchItemsInView.Add(item);
            }
        }

        /// <summary>
        /// Removes a search result from the collection of search results currently in view
        /// </summary>
        private void OnSearchItemDisappearing(object sender, ItemDisappearingEventArgs e)
        {
            // A non-result item gives null here, and removing null from the list leaves it
            // unchanged; only the first matching entry is removed.
            var item = e.ItemData as MarshalledSearchResult;
            searchItemsInView.Remove(item);
        }
    }
}
