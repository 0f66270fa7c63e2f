using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Docunet.Events;
using Docunet.Model;
using Docunet.Model.Documents;
using Docunet.Services;

using Prism.Commands;
using Prism.Events;
using Prism.Navigation;

using Rg.Plugins.Popup.Services;

using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.ComboBox;

using Dordetro.Core.Services.Interfaces;

using Xamarin.Essentials;
using Xamarin.Forms;

using DelegateCommand = Prism.Commands.DelegateCommand;
using IAppService = Docunet.Services.IAppService;

namespace Docunet.ViewModels.PopupPages
{
    /// <summary>
    /// View model for the tag filter popup. Local selection changes are mirrored into the tag
    /// service, and document filtering is re-raised after each change.
    /// </summary>
    public class DocumentTagsPopupViewModel : ViewModelBase, IDestructible
    {
        // Services
        private readonly ITagService tagService;
        private readonly IEventAggregator eventAggregator;

        private readonly ILayoutService layoutService;

        // User config
        private bool includeDocumentsWithNoTagsSwitchEnabled;
        private bool changed;

        // Search TextBox
        private ObservableCollection<Tag> filteredTags = new ObservableCollection<Tag>();

        private CancellationTokenSource filterCancellationToken = new CancellationTokenSource();
        private string tagFilterString = string.Empty;
        private ObservableCollection<Tag> localSelectedTags = new ObservableCollection<Tag>();

        //Constructor
        public DocumentTagsPopupViewModel(
                                         INavigationService navigationService,
                                         ILayoutService layoutService,
                                         IAppService appService,
                                         ILoggingService loggingService,
                                         ITagService tagService,
                                         IEventAggregator eventAggregator
                                                                            )
                                         : base(navigationService, appService,
             loggingService, eventAggregator)
        {
            this.layoutService = layoutService;
            this.tagService = tagService;
            this.eventAggregator = eventAggregator;

            // Commands
            ClosePopupCommand = new DelegateCommand(DismissPopup);
            FilterTagsCommand = new DelegateCommand(FilterTags);

            // The toggle can run only while CanExecuteCommand is true. That flag is set from
            // outside this class, and nothing raises CanExecuteChanged when it changes.
            IncludeDocumentsWithNoTagsToggledCommand = new DelegateCommand<SfSwitch>(HandleIncludeDocumentsWithNoTagsToggled, s => CanExecuteCommand);

            // add all tags in a single command, or remove all
            SelectAllCommand = new DelegateCommand<string>(s => { AllTagsSelected(s); });

            // Setup the filter to include all the tags
            FilteredTags = tagService.AllTags;

            // Populate the local selected tags with the currently selected tags (we will have to reset if user hits cancel)
            LocalSelectedTags.Clear();

            // Observable Collection Events
            LocalSelectedTags.CollectionChanged += LocalSelectedTags_CollectionChanged;

            var selectedTags = FilteredTags.Where(t => t.Selected).ToList();
            selectedTags.ForEach(LocalSelectedTags.Add);

            // With no tags selected, untagged documents are always included and the switch is
            // disabled. The same rule is applied again after every selection change.
            if (LocalSelectedTags.Count() == 0)
            {
                IncludeDocumentsWithNoTagsSwitchEnabled = false;
                DocunetConfiguration.IncludeDocumentsWithNoTags = true;
            }
            else
            {
                IncludeDocumentsWithNoTagsSwitchEnabled = true;
            }
        }

        // User config
        public bool IncludeDocumentsWithNoTagsSwitchEnabled
        {
            get => includeDocumentsWithNoTagsSwitchEnabled;
            set => SetProperty(ref includeDocumentsWithNoTagsSwitchEnabled, value);
        }

        public bool Changed
        {
            get => changed;
            set => SetProperty(ref changed, value);
        }

        /// <summary>
        /// xamarin.forms = 16x16, xamarin.android,ios,ipados = 24x24, xamarin.ios = 54x54 .
        /// </summary>
        public ImageSource ClosePopupImage => ClosePopupImageSource;

        private static readonly ImageSource ClosePopupImageSource =
            StaticMethods.GetImagePath("ic_close_tab.png");

        /// <summary>
        /// Command to close
        /// </summary>
        public DelegateCommand ClosePopupCommand { get; set; }

        public DelegateCommand<string> SelectAllCommand { get; set; } 

        public DocunetConfiguration DocunetConfiguration
        {
            get => LayoutService.DocunetConfiguration;
        }

        public string TagFilterString
        {
            get => tagFilterString;
            set => SetProperty(ref tagFilterString, value);
        }

        public ILayoutService LayoutService => layoutService;

        public bool CanExecuteCommand { private get; set; }

        /// <summary>
        /// Command to filter tags with searchTextBox
        /// </summary>
        public DelegateCommand FilterTagsCommand { get; set; }

        /// <summary>
        /// Command to toggle whether documents with no tags are included
        /// </summary>
        public DelegateCommand<SfSwitch> IncludeDocumentsWithNoTagsToggledCommand { get; set; }

        /// <summary>
        /// Master list of tags (received from Docunet)
        /// </summary>
        public ObservableCollection<Tag> AllTags
        {
            get => tagService.AllTags;
        }

        /// <summary>
        /// And Filtered tags
        /// </summary>
        public ObservableCollection<Tag> FilteredTags
        {
            get => filteredTags;
            set => SetProperty(ref filteredTags, value);
        }

        public ObservableCollection<Tag> LocalSelectedTags
        {
            get => localSelectedTags;
            set => SetProperty(ref localSelectedTags, value);
        }

        public override void Destroy()
        {
            base.Destroy();
            LocalSelectedTags.CollectionChanged -= LocalSelectedTags_CollectionChanged;
        }

        private void HandleIncludeDocumentsWithNoTagsToggled(SfSwitch zwitch)
        {
            // A null IsOn, the switch's indeterminate state, is treated as off.
            var on = zwitch.IsOn ?? false;

            DocunetConfiguration.IncludeDocumentsWithNoTags = on;

            eventAggregator.GetEvent<TagsChangedEvent>().Publish();
            eventAggregator.GetEvent<FilterHDocumentsEvent>().Publish(true);
        }

        private async void DismissPopup()
        {
            // Filter events are published on close only if something changed since the last
            // publish.
            if (Changed)
            {
                eventAggregator.GetEvent<TagsChangedEvent>().Publish();
                eventAggregator.GetEvent<FilterHDocumentsEvent>().Publish(true);
                Changed = false;
            }

            await PopupNavigation.Instance.PopAsync(true);

            // safe to unsubscribe even if already done, sometimes this was not working so an extra here to make sure I dont
            // subscribe to collection change listener more than once and get unpredicable results
            LocalSelectedTags.CollectionChanged -= LocalSelectedTags_CollectionChanged;
        }

        private void LocalSelectedTags_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Spotted some sort of race to do the below at the same time , my thinking (it was a cause of a crash) is that because
            // the ui is being modified (combobox) whilst the tagservice is being modified it can cause an exception
            // So here we will queue this up in the ui thread and all will be fine

            MainThread.BeginInvokeOnMainThread(() =>
            {
                // Set status flag
                Changed = true;
                // Only the first item of each change is forwarded to the tag service. A multi-item
                // add or remove would drop the rest.
                if (e.Action == NotifyCollectionChangedAction.Add && e.NewItems.Count > 0)
                {
                    var newTag = e.NewItems[0];

                    LoggerFacade.Log("new tag added", Prism.Logging.Category.Debug, Prism.Logging.Priority.Medium);
                    tagService.AddTagToSelected(newTag as Tag);
                }

                if (e.Action == NotifyCollectionChangedAction.Remove
                    && e.OldItems.Count > 0)
                {
                    var tagToRemove = e.OldItems[0];

                    LoggerFacade.Log("tag removed", Prism.Logging.Category.Debug, Prism.Logging.Priority.Medium);
                    tagService.RemoveTagFromSelected(tagToRemove as Tag);
                }

                if (LocalSelectedTags.Count() == 0)
                {
                    IncludeDocumentsWithNoTagsSwitchEnabled = false;
                    DocunetConfiguration.IncludeDocumentsWithNoTags = true;
                }
                else
                {
                    IncludeDocumentsWithNoTagsSwitchEnabled = true;
                }

                eventAggregator.GetEvent<TagsChangedEvent>().Publish();
                eventAggregator.GetEvent<FilterHDocumentsEvent>().Publish(true);
            });
        }

        private void FilterTags()
        {
            // manage cancellable token
            Interlocked.Exchange(ref filterCancellationToken, new CancellationTokenSource()).Cancel();

            // OnlyOnRanToCompletion skips cancelled delays. Running on the captured context keeps
            // the FilteredTags update on the UI thread.
            Task.Delay(System.TimeSpan.FromMilliseconds(200), filterCancellationToken.Token)
                .ContinueWith(obj =>
                {
                    SearchTags();
                }, CancellationToken.None, TaskContinuationOptions.OnlyOnRanToCompletion,
                              TaskScheduler.FromCurrentSynchronizationContext());
        }

        private void SearchTags()
        {
            if (!string.IsNullOrWhiteSpace(TagFilterString))
            {
                // The match is a case-insensitive substring match on UpdatedName. An empty or
                // whitespace query restores the full list.
                FilteredTags = new ObservableCollection<Tag>(AllTags.Where(i => i.UpdatedName.ToLower().Contains(TagFilterString.ToLower())).ToList());
            }
            else
            {
                FilteredTags = AllTags;
            }
        }

        private void AllTagsSelected(string param)
        {
            // This acts only on the tags currently shown by the search filter. Any param other
            // than "Select" deselects them.
            foreach (var tag in FilteredTags)
            {
                if (param == "Select")
                {
                    // Add does not check for existing entries, so tags already selected are skipped.
                    if (!LocalSelectedTags.Contains(tag))
                    {
                        LocalSelectedTags.Add(tag);
                    }
                }
                else
                {
                    LocalSelectedTags.Remove(tag);
                }
            }
        }
    }
}
