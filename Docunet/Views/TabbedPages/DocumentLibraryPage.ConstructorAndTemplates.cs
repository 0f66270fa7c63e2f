/*
 * Builds the page's row, header, swipe, filter-chip and popup templates in code, and keeps the
 * event handlers of at most one view model attached to the page. The constructor runs
 * InitializeComponent, hooks BindingContextChanged, builds the templates and only then turns on
 * view-model autowiring. Each binding-context change detaches the previously wired view model's
 * events and event-aggregator subscriptions and attaches those of the new one. Destroy detaches
 * everything, destroys the view model when it is an IDestructible and clears the binding context.
 * A small selector class picks templates from each item's runtime type.
 */
using System;
using Docunet.Behaviours;
using Docunet.Events;
using Docunet.Events.Navigation;
using Docunet.Events.Table;
using Docunet.Model;
using Docunet.Model.Documents;
using Prism.Mvvm;
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Docunet.Views.TabbedPages
{
    public partial class DocumentLibraryPage : ContentPage, IActiveAware, IDestructible
    {
        public DocumentLibraryPage()
        {
            // The named controls that CreateTemplates configures (TableSections, FiltersChip,
            // infoPopOutLayout) are assigned by InitializeComponent, so it has to run before
            // template creation.
            InitializeComponent();

            BindingContextChanged += DocumentLibraryPage_BindingContextChanged;

            CreateTemplates();
            // The view model is resolved here, after the handler is in place, so its events are wired.
            ViewModelLocator.SetAutowireViewModel(this, true);
        }

        /// <summary>
        /// Tree-row selector: an item implementing IGroup gets the group header row, and any other
        /// item gets the document row.
        /// </summary>
        private DataTemplate TOCGroupHeaderSelector;
        /// <summary>
        /// Produces a new, blank ContentView each time it is instantiated.
        /// </summary>
        private DataTemplate EmptyTemplate;
        /// <summary>
        /// The view model whose handlers are currently attached, or null. Keeping it lets Unwire
        /// detach from the old view model after BindingContext already points at a new one.
        /// </summary>
        private ViewModels.TabbedPages.DocumentLibraryPageViewModel wiredViewModel;

        /// <summary>
        /// The code-built templates: tree rows (group header or document), table rows (content
        /// section or notice), their swipe panels, the table header, filter chips and the
        /// document information popup.
        /// </summary>
        private void CreateTemplates()
        {
            EmptyTemplate = new DataTemplate(() => new ContentView());
            var documentTemplate = new DataTemplate(LoadDocumentTemplate);
            var groupTemplate = new DataTemplate(LoadTreeGroupTemplate);
            // For example, a group item resolves to groupTemplate, while a document item, or null,
            // falls through to documentTemplate.
            TOCGroupHeaderSelector = new ItemTypeTemplateSelector(item => item is IGroup ? groupTemplate : documentTemplate);

            // The loader receives this page in parentValues, so every content-section row it
            // builds has the page available.
            var contentTemplate = new DataTemplate(new ContentSectionTemplateLoader { parentValues = new object[] { this } }.LoadDataTemplate);
            var noticeTemplate = CreateNoticeTemplate();
            // Items of type TabData become notice rows, and every other item becomes a
            // content-section row.
            TableSections.ItemTemplate = new ItemTypeTemplateSelector(item => item is TabData ? noticeTemplate : contentTemplate);
            TableSections.HeaderTemplate = new DataTemplate(LoadTableHeaderTemplate);
            var swipeOpenTemplate = CreateSwipeOpenTemplate();
            var swipeNoticeTemplate = CreateSwipeTemplate();
            // Left swipe follows the same type split, so notices and content sections each get
            // their own swipe panel.
            TableSections.LeftSwipeTemplate = new ItemTypeTemplateSelector(item => item is TabData ? swipeNoticeTemplate : swipeOpenTemplate);

            FiltersChip.ItemTemplate = CreateFilterChipTemplate();
            // Starts with an empty, observable selection, so the chips begin unselected and later
            // selections can be observed.
            FiltersChip.SelectedItems = new System.Collections.ObjectModel.ObservableCollection<object>();

            // With the header and footer hidden, the popup shows only the content built by
            // LoadDocumentInfoTemplate.
            infoPopOutLayout.PopupView.ShowHeader = false;
            infoPopOutLayout.PopupView.ShowFooter = false;
            infoPopOutLayout.PopupView.ContentTemplate = new DataTemplate(LoadDocumentInfoTemplate);
        }

        /// <summary>A group row of the library tree: the group's name on the header colour.</summary>
        private object LoadTreeGroupTemplate()
        {
            // InputTransparent lets taps on the label reach the row underneath.
            var name = new Label { FontAttributes = FontAttributes.Bold, InputTransparent = true, VerticalTextAlignment = TextAlignment.Center };
            name.SetBinding(Label.TextProperty, "Name");
            // Dynamic resources are re-read when the resource changes, so a theme switch recolours
            // existing rows.
            name.SetDynamicResource(Label.TextColorProperty, "inactiveText");
            var row = new Grid { Padding = new Thickness(8, 4), Children = { name } };
            row.SetDynamicResource(VisualElement.BackgroundColorProperty, "listHeaderBackground");
            return row;
        }

        /// <summary>Moves the view model's events and subscriptions from the previous binding context to the new one.</summary>
        private void DocumentLibraryPage_BindingContextChanged(object sender, EventArgs e)
        {
            // Detach the old view model first; otherwise it would keep calling into this page
            // after the context changed.
            Unwire();
            wiredViewModel = DocumentLibraryPageViewModel;
            var vm = wiredViewModel;
            // A cleared or non-matching binding context leaves nothing wired.
            if (vm == null)
            {
                return;
            }
            vm.ShowFilters += DocumentLibraryPageViewModel_ShowFilters;
            vm.HideFilters += DocumentLibraryPageViewModel_HideFilters;
            vm.DismissPopup += DocumentLibraryPageViewModel_DismissPopup;
            vm.ScrollDocumentEvent += DocumentLibraryPageViewModel_ScrollDocumentEvent;
            vm.ResetSwipe += DocumentLibraryPageViewModel_ResetSwipe;
            vm.RequestRedraw += DocumentLibraryPageViewModel_RequestRedraw;
            vm.onShowSectionOnTOC += DocumentLibraryPageViewModel_onShowSectionOnTOC;
            vm.ShowDocInfoPopup += DocumentLibraryPageViewModel_ShowDocInfoPopup;
            // Each aggregator subscription here has a matching Unsubscribe in Unwire with the same
            // handler, which is what lets Unwire remove it.
            vm.EventAggregator.GetEvent<TabDataUpdatedEvent>().Subscribe(HandleNoticeUpdate);
            vm.EventAggregator.GetEvent<HGroupsExpandedEvent>().Subscribe(HandleHGroupsExpandedEvent);
            vm.EventAggregator.GetEvent<ScrollTableSectionEvent>().Subscribe(ScrollToSection);
            vm.EventAggregator.GetEvent<TabbedPageChangedEvent>().Subscribe(HandleTabChanged);
            vm.EventAggregator.GetEvent<ShowMasterEvent>().Subscribe(HandleShowMaster);
            vm.EventAggregator.GetEvent<UpdateGroupExpansionEvent>().Subscribe(UpdateNodeExpansionState);
            vm.EventAggregator.GetEvent<RemoveNodeEvent>().Subscribe(RemoveNode);
        }

        private void Unwire()
        {
            // The field is cleared before detaching, so a second call returns early and does not
            // unsubscribe twice.
            var vm = wiredViewModel;
            wiredViewModel = null;
            if (vm == null)
            {
                return;
            }
            vm.ShowFilters -= DocumentLibraryPageViewModel_ShowFilters;
            vm.HideFilters -= DocumentLibraryPageViewModel_HideFilters;
            vm.DismissPopup -= DocumentLibraryPageViewModel_DismissPopup;
            vm.ScrollDocumentEvent -= DocumentLibraryPageViewModel_ScrollDocumentEvent;
            vm.ResetSwipe -= DocumentLibraryPageViewModel_ResetSwipe;
            vm.RequestRedraw -= DocumentLibraryPageViewModel_RequestRedraw;
            vm.onShowSectionOnTOC -= DocumentLibraryPageViewModel_onShowSectionOnTOC;
            vm.ShowDocInfoPopup -= DocumentLibraryPageViewModel_ShowDocInfoPopup;
            vm.EventAggregator.GetEvent<TabDataUpdatedEvent>().Unsubscribe(HandleNoticeUpdate);
            vm.EventAggregator.GetEvent<HGroupsExpandedEvent>().Unsubscribe(HandleHGroupsExpandedEvent);
            vm.EventAggregator.GetEvent<ScrollTableSectionEvent>().Unsubscribe(ScrollToSection);
            vm.EventAggregator.GetEvent<TabbedPageChangedEvent>().Unsubscribe(HandleTabChanged);
            vm.EventAggregator.GetEvent<ShowMasterEvent>().Unsubscribe(HandleShowMaster);
            vm.EventAggregator.GetEvent<UpdateGroupExpansionEvent>().Unsubscribe(UpdateNodeExpansionState);
            vm.EventAggregator.GetEvent<RemoveNodeEvent>().Unsubscribe(RemoveNode);
        }

        public void Destroy()
        {
            // Handlers are removed before the view model is destroyed and the binding context
            // cleared; clearing it runs the BindingContextChanged handler with nothing to wire.
            Unwire();
            // Removed before the context is set to null, so that assignment cannot reach the
            // wiring handler again.
            BindingContextChanged -= DocumentLibraryPage_BindingContextChanged;
            (BindingContext as IDestructible)?.Destroy();
            BindingContext = null;
        }

        /// <summary>Chooses a row template from the row's item.</summary>
        private sealed class ItemTypeTemplateSelector : DataTemplateSelector
        {
            private readonly Func<object, DataTemplate> select;

            public ItemTypeTemplateSelector(Func<object, DataTemplate> select)
            {
                this.select = select;
            }

            /// <summary>
            /// The container is ignored; the choice depends only on the item.
            /// </summary>
            protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
            {
                return select(item);
            }
        }
    }
}
