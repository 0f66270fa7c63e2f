/*
 * Wires the document library page to app-wide static handler events and keeps the rightSearchBar
 * text in step with the view model's Search string. The constructor resolves the topic event
 * aggregator, sets the list templates and attaches handlers to static events. Destroy detaches
 * those same handlers and releases the project subscription, so it has to run before the page
 * stops receiving them. Selecting a thesaurus row builds a filter string, saves it and shows it in
 * the search bar. OnPropertyChanged reacts to activation, apply-button enablement and overview
 * status by refreshing view model state, applying rules or appending to Search.
 */
using System;
using Xamarin.Forms.Xaml;
using Docunet.ViewModels.TabbedPages;
using Syncfusion.SfListView.XForms;
using Syncfusion.SfTreeView.XForms;
using Dordetro.Core.Events;
using Xamarin.Forms;
using Syncfusion.SfAutoComplete.XForms;
using Dordetro.Core.Models.Tables;
using System.Linq;
using Newtonsoft.Json;
using Docunet.Services;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Prism.Events;
using Prism.Navigation;
using Docunet.Behaviours;
using Docunet.Views.Modals;

namespace Docunet.Views.TabbedPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocumentLibraryPage : ContentPage, IActiveAware, IDestructible
    {
        /// <summary>
        /// Property-changed callback that copies the view model's Search into rightSearchBar. It
        /// returns early when the new value is a string, when the bar isn't found by name, or when
        /// Search is null or empty, so this path never clears the bar.
        /// </summary>
        private static void OnDocTopicPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var myUserControl = (DocumentLibraryPage)bindable;

            var searchBar = myUserControl.FindByName<SfAutoComplete>("rightSearchBar");

            if (newValue is string || searchBar == null || string.IsNullOrEmpty(((DocumentLibraryViewModel)myUserControl.BindingContext)?.Search))
                return;

            // JsonConvert throws on text that isn't valid JSON, and that happens before the search
            // bar text is set.
            var details = JsonConvert.DeserializeObject<RightPanelChangedViewModel>(newValue.ToString());

            searchBar.Text = ((DocumentLibraryViewModel)myUserControl.BindingContext).Search;
        }

        public DocumentLibraryPage()
        {
            // Resolved from the app's container; Destroy uses this aggregator to unsubscribe
            // ProjectChangedViewModelToken.
            TopicEventAggregator = App.NavigationImplementation.Container.Resolve<ITopicEventAggregator>();
            InitializeComponent();
            this.InitialScrollLoadItemCount = 49;
            this.LoadOnDemandReloadThreshold = 1;
            // Templates are read from the page Resources with "as", so a missing key leaves the
            // template null instead of throwing.
            sfList.GroupHeaderTemplate = Resources["doclibraryheadertemp"] as DataTemplate;
            sfList.ItemTemplate = Resources["doclibraryitemtemp"] as DataTemplate;
            sh.ModalClosed += Sh_ModalClosed;
            // These are static events, which keep a reference to this page until Destroy removes
            // the same handlers. Register scrolls to the last selected item and UnRegister scrolls
            // back to the top.
            EventCollectionChangedHandler.Register += EventCollectionChangedHandlerRegister;
            EventCollectionChangedHandler.UnRegister += EventCollectionChangedHandlerUnRegister;
            TermBoundaryChoreography.Register += EventCollectionChangedHandlerRegister;
            TermBoundaryChoreography.UnRegister += EventCollectionChangedHandlerUnRegister;
            SelectedLibrariesHandler.Register += EventCollectionChangedHandlerRegister;
            SelectedLibrariesHandler.UnRegister += EventCollectionChangedHandlerUnRegister;
            ViewStateHandler.UnRegister += EventCollectionChangedHandlerRegister;
            ViewStateHandler.UnRegister += EventCollectionChangedHandlerUnRegister;
            ProjectFilterChangedHandler.ProjectFilterChanged += ProjectPropertyChanged;
            OverviewBoundaryChangedHandler.OverviewPageFilterRegistered += OnOverviewChange;
            OverviewBoundaryChangedHandler.OverviewPageFilterDeRegistered += OnOverviewClose;
            this.BindingContextChanged += HandleBindingContextChanged;
            // Each overlay control gets its own renderer instance.
            varSearch.OverlayRenderer = new SfSearchListAdornmentRenderer();
            userDefinedFilter.OverlayRenderer = new SfSearchListAdornmentRenderer();
        }

        /// <summary>
        /// The filter joins Zone, Uom, Dimension and Parameter with single spaces, so "A", "m",
        /// "D", "P" gives "A m D P". Search is assigned before the comparison, so it is set even
        /// when unchanged. The dropdown toggle, save and bar update run only when the text differs.
        /// </summary>
        private async void mntThesaurusView_SelectedZoneChanged(object sender, DataTreeGridSelectionChangedEventArgs e)
        {
            if (mntThesaurusView.SelectedItem != null)
            {
                var selectedItem = (Monitoring_Thesaurus)mntThesaurusView.SelectedItem;
                var newFilter = $"{selectedItem.Zone} {selectedItem.Uom} {selectedItem.Dimension} {selectedItem.Parameter}";
                var viewModel = (DocumentLibraryViewModel)BindingContext;
                var previousSearch = viewModel.Search;
                viewModel.Search = newFilter;
                if (newFilter != previousSearch)
                {
                    sh.ToggleDropDown();
                    var searchBar = FindByName<SfAutoComplete>("rightSearchBar");
                    if (searchBar != null)
                    {
                        // The save is awaited before the bar text and flags change. Setting
                        // SelectedAutoCompletionFilter to MonitoringThesaurus makes the
                        // IsFilterApplyButtonEnabled branch of OnPropertyChanged skip ApplyRule.
                        await viewModel.SaveRightPanelChange();
                        searchBar.Text = viewModel.Search;
                        viewModel.IsFilterChecked = false;
                        viewModel.SelectedAutoCompletionFilter = FilterType.MonitoringThesaurus;
                    }
                }
            }
        }

        /// <summary>
        /// Scrolls to the data source item whose Id matches the last entry in the selected items.
        /// The casts expect DataSource.DataSource to be an ObservableCollection&lt;SiteWorks&gt;
        /// and SelectedItem an ObservableCollection&lt;object&gt; holding SiteWorks; other types
        /// throw InvalidCastException.
        /// </summary>
        public void EventCollectionChangedHandlerRegister(object sender, EventArgs args)
        {
            if (sfList?.DataSource?.DataSource != null && sfList.SelectedItem != null)
            {
                var datasource = ((ObservableCollection<SiteWorks>)sfList.DataSource.DataSource);
                sfList.ScrollTo(datasource.FirstOrDefault(x => x.Id == ((SiteWorks)((ObservableCollection<object>)sfList.SelectedItem).LastOrDefault()).Id));
            }
        }

        public void EventCollectionChangedHandlerUnRegister(object sender, EventArgs args)
        {
            // Resets the list to its first row.
            sfList.ScrollToRowIndex(0);
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            // Only three property names get extra handling; every other name only reaches the base
            // implementation.
            if (propertyName == "IsActive")
            {
                var vm = (DocumentLibraryViewModel)BindingContext;
                // Raising these notifications makes bindings re-read both properties whenever the
                // page's active state changes.
                vm.OnPropertyChanged(nameof(DocumentLibraryViewModel.IsToggledBackFirstTime));
                vm.OnPropertyChanged(nameof(DocumentLibraryViewModel.IsVendorSiteVisible));

                // ApplyRule runs only when the view model is active, the filter is checked and the
                // apply button is enabled.
                if (vm.IsActive && vm.IsFilterChecked && vm.IsFilterApplyButtonEnabled)
                    vm.ApplyRule();

                var searchBar = FindByName<SfAutoComplete>("rightSearchBar");

                if (!string.IsNullOrEmpty(vm.Search) && searchBar != null)
                    searchBar.Text = vm.Search;

                // Vendor sites load only when the source is null or empty, so activating the page
                // again doesn't reload a populated list.
                if (vm.VendorSiteSource == null || vm.VendorSiteSource.Count <= 0)
                    vm.LoadVendorSites();
            }
            else if (propertyName == "IsFilterApplyButtonEnabled")
            {
                var vm = (DocumentLibraryViewModel)BindingContext;

                // Same gate as on activation, except that it skips ApplyRule when the current
                // filter came from the monitoring thesaurus.
                if (vm.IsActive && vm.IsFilterChecked && vm.IsFilterApplyButtonEnabled && vm.SelectedAutoCompletionFilter != FilterType.MonitoringThesaurus)
                    vm.ApplyRule();
            }
            else if (propertyName == "OverviewPageOpenStatus")
            {
                var viewModel = (DocumentLibraryViewModel)BindingContext;
                // Appends the SQ of the project that matches the overview status, separated by a
                // semicolon: Search "abc" with SQ "x1" gives "abc;x1", and an empty Search gives
                // "x1". Any other status, or a null project, leaves Search unchanged.
                if (viewModel.OverviewPageOpenStatus == ModalToolBarMenu.Vist && viewModel.SelectedProject != null)
                {
                    viewModel.Search = string.IsNullOrEmpty(viewModel.Search) ? viewModel.SelectedProject.SQ : $"{viewModel.Search};{viewModel.SelectedProject.SQ}";
                }
                else if (viewModel.OverviewPageOpenStatus == ModalToolBarMenu.AmberIssue && viewModel.SelectedProjectForTrendSheetList != null)
                {
                    viewModel.Search = string.IsNullOrEmpty(viewModel.Search) ? viewModel.SelectedProjectForTrendSheetList.SQ : $"{viewModel.Search};{viewModel.SelectedProjectForTrendSheetList.SQ}";
                }
                else if (viewModel.OverviewPageOpenStatus == ModalToolBarMenu.Incident && viewModel.SelectedProjectForIncident != null)
                {
                    viewModel.Search = string.IsNullOrEmpty(viewModel.Search) ? viewModel.SelectedProjectForIncident.SQ : $"{viewModel.Search};{viewModel.SelectedProjectForIncident.SQ}";
                }
            }
        }

        /// <summary>
        /// IActiveAware member as a plain auto-property; setting it raises no change notification
        /// of its own.
        /// </summary>
        public bool IsActive { get; set; }
        public ITopicEventAggregator TopicEventAggregator { get; }
        public ISubscription<ProjectChangedViewModel> ProjectChangedViewModelToken { get; set; }
        public ViewType ViewType => Docunet.ViewType.DocumentLibraryPage;
        /// <summary>
        /// Releases the project subscription and detaches the static handler events attached in
        /// the constructor.
        /// </summary>
        public void Destroy()
        {
            // The unsubscribe is skipped when no token was stored.
            if (ProjectChangedViewModelToken != null)
                TopicEventAggregator.UnSubscribe(ProjectChangedViewModelToken);
            EventCollectionChangedHandler.Register -= EventCollectionChangedHandlerRegister;
            EventCollectionChangedHandler.UnRegister -= EventCollectionChangedHandlerUnRegister;
            TermBoundaryChoreography.Register -= EventCollectionChangedHandlerRegister;
            TermBoundaryChoreography.UnRegister -= EventCollectionChangedHandlerUnRegister;
            SelectedLibrariesHandler.Register -= EventCollectionChangedHandlerRegister;
            SelectedLibrariesHandler.UnRegister -= EventCollectionChangedHandlerUnRegister;
            ViewStateHandler.UnRegister -= EventCollectionChangedHandlerRegister;
            ViewStateHandler.UnRegister -= EventCollectionChangedHandlerUnRegister;
            ProjectFilterChangedHandler.ProjectFilterChanged -= ProjectPropertyChanged;
            OverviewBoundaryChangedHandler.OverviewPageFilterRegistered -= OnOverviewChange;
            OverviewBoundaryChangedHandler.OverviewPageFilterDeRegistered -= OnOverviewClose;
        }
    }
}
