/*
 * Checks the server for document updates by posting the installed group tree. Deletes and metadata
 * changes are applied at once; additions and updates are offered as flat lists and as mandatory
 * and optional trees, and filters work on copies of those trees. Started items go onto at most
 * three download queues. Each InstallUpdates task drains one queue and then picks up started rows
 * left unqueued; installGate guards the shared queue state, and the last task to finish reloads
 * documents and refreshes counts on the main thread. Branding, CrewNet notices and profile removal
 * use their own endpoints, and generic API calls are stored as JSON files and sent in name order.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Docunet.Constants;
using Docunet.Events;
using Docunet.Events.Table;
using Docunet.Events.Updates;
using Docunet.Extensions;
using Docunet.Model;
using Docunet.Model.AppData.Documents;
using Docunet.Model.Documents;
using Dordetro.Core.Events;
using Dordetro.Core.Interfaces;
using Dordetro.Core.Model.AppData;
using Dordetro.Core.Model.Downloader;
using Dordetro.Core.Model.Info;
using Dordetro.Core.Services.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PCLStorage;
using Prism.Commands;
using Prism.Events;
using Prism.Logging;
using Prism.Services;
using Xamarin.Forms;

namespace Docunet.Services
{
    /// <summary>
    /// The update check and its lists, the download and install queue, branding, CrewNet notices and
    /// the generic API queue.
    /// </summary>
    public partial class DocunetUpdateService
    {
        /// <summary>
        /// A queued generic API call that has failed this many times is dropped.
        /// </summary>
        public const int MaxGenericApiAttempts = 5;

        /// <summary>
        /// BuildUpdateData adds a new queue only while fewer than this many exist; after that, each
        /// item goes to the shortest queue.
        /// </summary>
        private const int MaxDownloadSlots = 3;

        private readonly IEventAggregator eventAggregator;
        private readonly ILoggingService loggerFacade;
        private readonly IPersistenceService persistenceService;
        private readonly IUserService userService;
        private readonly INetworkService networkService;
        private readonly IStorageService storageService;
        private readonly IPageDialogService pageDialogService;
        private readonly ITokenService tokenService;
        private readonly IAnnotateService annotateService;
        private readonly IDocumentService documentService;
        private readonly IDocunetManualService docunetManualService;
        private readonly ITabService tabService;
        /// <summary>
        /// One permit, taken with a zero wait, so a ProcessGenericApiQueue call made while another
        /// is running returns at once instead of waiting.
        /// </summary>
        private readonly SemaphoreSlim queueGate = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Guards DownloadDistribution, activeDownloads and runningInstalls, and the reads and
        /// removals of Updates inside the install loops.
        /// </summary>
        private readonly object installGate = new object();
        /// <summary>
        /// Items an install loop has taken off a queue and is working on. BuildUpdateData and the
        /// loops check it so an item in progress is never queued or picked up again.
        /// </summary>
        private readonly HashSet<IDocumentResponse> activeDownloads = new HashSet<IDocumentResponse>();

        private ObservableCollection<IDocumentResponse> updates = new ObservableCollection<IDocumentResponse>();
        private ObservableCollection<IHGroupResponse> hUpdates = new ObservableCollection<IHGroupResponse>();
        private ObservableCollection<IHGroupResponse> hInstalls = new ObservableCollection<IHGroupResponse>();
        private ObservableCollection<IHGroupResponse> allInstalls = new ObservableCollection<IHGroupResponse>();
        /// <summary>
        /// Flat lists that HandleUpdateFilterCommand and GetFilteredUpdates run the filter
        /// predicates over, to count and return matches.
        /// </summary>
        private List<HDocumentResponse> currentFiltered = new List<HDocumentResponse>();
        private List<HDocumentResponse> currentInstallFiltered = new List<HDocumentResponse>();
        private string availableUpdatesCount = string.Empty;
        private string unreadDocumentsCount = string.Empty;
        private int numberUnreadDocuments;
        private int messagesInQueue;
        /// <summary>
        /// Number of InstallUpdates tasks running. The task that brings it back to zero does the
        /// final cleanup and reload.
        /// </summary>
        private int runningInstalls;
        private bool installingUpdates;
        private bool downloadingUpdates;
        private bool sendingMessagesPreUpdate;
        private bool hasErrored;
        private bool isInstallsActive;
        private bool isUpdatesActive;
        private bool showNoDocuments;
        private bool showNoInstallDocuments;
        private bool checkingForUpdates;
        private string updateFilter;
        private string installFilter;
        /// <summary>
        /// MinValue stands for no successful check yet and is shown as "Never".
        /// </summary>
        private DateTime lastUpdateCheckDate = DateTime.MinValue;
        private DocunetWebViewService webViewService;

        public DocunetUpdateService(IEventAggregator eventAggregator, ILoggingService loggerFacade, IPersistenceService persistenceService,
            IUserService userService, INetworkService networkService, IStorageService storageService, IPageDialogService pageDialogService,
            ITokenService tokenService, IAnnotateService annotateService, IDocumentService documentService,
            IDocunetManualService docunetManualService, ITabService tabService)
        {
            this.eventAggregator = eventAggregator;
            this.loggerFacade = loggerFacade;
            this.persistenceService = persistenceService;
            this.userService = userService;
            this.networkService = networkService;
            this.storageService = storageService;
            this.pageDialogService = pageDialogService;
            this.tokenService = tokenService;
            this.annotateService = annotateService;
            this.documentService = documentService;
            this.docunetManualService = docunetManualService;
            this.tabService = tabService;

            UpdateFilterCommand = new DelegateCommand(HandleUpdateFilterCommand);
            AttemptInstallCommand = new DelegateCommand<object>(HandleInstall);
            // The command runs the check through an async lambda; the result of the check is not
            // passed back to the command.
            CheckUpdatesCommand = new DelegateCommand<DocunetConfiguration>(async configuration => await HandleCheckForUpdates(configuration));

            // These subscriptions stay in place for the service's lifetime: filter events rebuild
            // the views, resume may restart a check, and connectivity changes go to the handler.
            eventAggregator.GetEvent<UpdateFilterEvent>().Subscribe(HandleUpdateFilterCommand);
            eventAggregator.GetEvent<OnResumeEvent>().Subscribe(HandleOnResume);
            Xamarin.Essentials.Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
        }

        #region Events
        public event EventHandler InstallingUpdatesChanged;
        public event EventHandler UpdateCheckStarted;
        public event EventHandler UpdateCheckCompleted;
        public event EventHandler UpdateCheckErrored;
        public event EventHandler UpdateCheckDeletesRunning;
        public event EventHandler NoUpdatesFoundAfterFilter;
        public event EventHandler UpdatesFoundAfterFilter;
        public event EventHandler<int> SendingQueuedMessages;
        public event EventHandler<MessageProgress> SendingQueuedMessage;
        public event EventHandler<int> PendingMessageChanged;
        #endregion

        #region Properties
        public DelegateCommand UpdateFilterCommand { get; }
        public DelegateCommand<object> AttemptInstallCommand { get; }
        public DelegateCommand<DocunetConfiguration> CheckUpdatesCommand { get; }

        public IList<string> FilterConditionItems { get; } = new List<string>
        {
            DocunetConstants.AllAvailableFilter, DocunetConstants.MandatoryOnlyFilter, DocunetConstants.MandatoryOptionalUpdatesOnlyFilter
        };

        public string SelectedCondition { get; set; } = DocunetConstants.AllAvailableFilter;

        /// <summary>
        /// Asks the network service every time it is read; the value is not cached.
        /// </summary>
        public bool LiveConnection => networkService.CheckConnectivity();

        public DocunetWebViewService DocunetWebViewService { set => webViewService = value; }

        public int MessagesInQueue
        {
            get => messagesInQueue;
            private set
            {
                // PendingMessageChanged fires only when SetProperty reports a real change of
                // count.
                if (SetProperty(ref messagesInQueue, value))
                {
                    PendingMessageChanged?.Invoke(this, value);
                }
            }
        }

        public ObservableCollection<IDocumentResponse> AvailableUpdates { get; } = new ObservableCollection<IDocumentResponse>();
        public ObservableCollection<IDocumentResponse> InstalledUpdates { get; } = new ObservableCollection<IDocumentResponse>();

        /// <summary>
        /// The update tree (mandatory group first) as the last check left it.
        /// </summary>
        public List<IHGroupResponse> HAvailableUpdates { get; private set; } = new List<IHGroupResponse>();

        /// <summary>
        /// Up to three download queues, each worked by one task.
        /// </summary>
        public List<List<IDocumentResponse>> DownloadDistribution { get; } = new List<List<IDocumentResponse>>();

        public ObservableCollection<IDocumentResponse> Updates { get => updates; set => SetProperty(ref updates, value); }
        public ObservableCollection<IHGroupResponse> HUpdates { get => hUpdates; set => SetProperty(ref hUpdates, value); }
        public ObservableCollection<IHGroupResponse> HInstalls { get => hInstalls; set => SetProperty(ref hInstalls, value); }
        public string AvailableUpdatesCount { get => availableUpdatesCount; set => SetProperty(ref availableUpdatesCount, value); }
        public string UnreadDocumentsCount { get => unreadDocumentsCount; set => SetProperty(ref unreadDocumentsCount, value); }
        public int NumberUnreadDocuments { get => numberUnreadDocuments; set => SetProperty(ref numberUnreadDocuments, value); }
        public string UpdateFilter { get => updateFilter; set => SetProperty(ref updateFilter, value); }
        public string InstallFilter { get => installFilter; set => SetProperty(ref installFilter, value); }
        public bool IsInstallsActive { get => isInstallsActive; set => SetProperty(ref isInstallsActive, value); }
        public bool IsUpdatesActive { get => isUpdatesActive; set => SetProperty(ref isUpdatesActive, value); }
        public bool SendingMessagesPreUpdate { get => sendingMessagesPreUpdate; set => SetProperty(ref sendingMessagesPreUpdate, value); }
        public bool HasErrored { get => hasErrored; set => SetProperty(ref hasErrored, value); }
        public bool ShowNoDocuments { get => showNoDocuments; set => SetProperty(ref showNoDocuments, value); }
        public bool ShowNoInstallDocuments { get => showNoInstallDocuments; set => SetProperty(ref showNoInstallDocuments, value); }
        public bool IsSleepActivate { get; set; }
        public bool CheckingForUpdates { get => checkingForUpdates; set => SetProperty(ref checkingForUpdates, value); }
        public bool DownloadingUpdates { get => downloadingUpdates; private set => SetProperty(ref downloadingUpdates, value); }

        public bool InstallingUpdates
        {
            get => installingUpdates;
            set
            {
                if (SetProperty(ref installingUpdates, value))
                {
                    InstallingUpdatesChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public DateTime LastUpdateCheckDate
        {
            get => lastUpdateCheckDate;
            set
            {
                SetProperty(ref lastUpdateCheckDate, value);
                // LastUpdateCheck has no setter of its own, so its change has to be raised here
                // whenever the date changes.
                RaisePropertyChanged(nameof(LastUpdateCheck));
            }
        }

        /// <summary>
        /// Formats with the current culture's general short date and time pattern.
        /// </summary>
        public string LastUpdateCheck => LastUpdateCheckDate == DateTime.MinValue ? "Never" : LastUpdateCheckDate.ToString("g");

        private UserProfile User => userService.CurrentUser;

        /// <summary>
        /// Uses the mobile endpoint when it is set, otherwise the plain endpoint; null when there
        /// is no user.
        /// </summary>
        private string PubHubEndPoint => string.IsNullOrEmpty(User?.MobileEndPoint) ? User?.EndPoint : User.MobileEndPoint;
        #endregion

        #region Update check
        public async Task<bool> GetAllUpdates(bool documentReset = false)
        {
            // Returns false without contacting the server when offline or when no user is signed
            // in.
            if (!networkService.CheckConnectivity() || User == null)
            {
                return false;
            }

            // Set before the try so the finally clears it on every return path, including a thrown
            // exception.
            CheckingForUpdates = true;
            try
            {
                if (documentReset)
                {
                    documentService.ResetDocuments();
                }

                // The request is the installed tree: root groups (with their children) and loose documents.
                var installed = GetInstalledDocuments();
                // The same response objects are split into root groups, which carry their
                // children, and documents that have no parent group.
                var (groups, documents) = GetRootGroupsAndDocuments(installed);
                var request = new JObject
                {
                    ["groups"] = JArray.FromObject(groups.Select(g => new HGroupRequest(g))),
                    ["documents"] = JArray.FromObject(documents.Select(d => new HDocumentRequest(d)))
                };

                // Built with standard Uri resolution, so a relative update path replaces the
                // endpoint's last path segment unless the endpoint ends with a slash.
                var url = new Uri(new Uri(PubHubEndPoint), DocunetConstants.PubHubUpdateUrl).ToString();
                var body = await networkService.PostAsync(url, new[]
                {
                    new KeyValuePair<string, string>("udid", User.DeviceID),
                    new KeyValuePair<string, string>("updates", request.ToString(Formatting.None))
                }, CancellationToken.None, User);

                // An empty body counts as an error and leaves the previous offers and trees
                // unchanged.
                if (string.IsNullOrEmpty(body))
                {
                    HasErrored = true;
                    return false;
                }

                var answer = JObject.Parse(body);
                var responses = new List<HDocumentResponse>();
                // Collects every document in the answer into a flat list. Each document is linked
                // to a group object built from the answer, but root-level groups are not attached
                // to any holder.
                ReadResponseTree(answer, null, responses);

                // Deletes and metadata changes are applied at once; the rest is offered.
                var deletes = responses.Where(r => r.Action == DocunetConstants.DeleteFlag).ToList();
                if (deletes.Count > 0)
                {
                    // Raised once before the first delete when the answer contains any deletes.
                    UpdateCheckDeletesRunning?.Invoke(this, EventArgs.Empty);
                    foreach (var delete in deletes)
                    {
                        await DeleteInstalledDocumentAsync(delete);
                    }
                }

                foreach (var metadata in responses.Where(r => r.Action == DocunetConstants.MetadataFlag))
                {
                    // Metadata-only changes are applied through the manual service with no
                    // download.
                    docunetManualService.AddOrUpdateDocument(metadata);
                }

                // Only add and update actions are offered; any other action is left out of the
                // lists and trees.
                var offered = responses.Where(r => r.Action == DocunetConstants.AddFlag || r.Action == DocunetConstants.UpdateFlag).ToList();

                // OrderBy on !Mandatory sorts false before true, so mandatory items come first.
                // The sort is stable, so server order is kept within each group.
                AvailableUpdates.ReplaceAll(offered.OrderBy(r => !r.Mandatory).Cast<IDocumentResponse>().ToList());
                // Each header is built by parsing the answer again, so each tree gets its own
                // group objects while both hold the same offered response objects.
                HAvailableUpdates = new List<IHGroupResponse>
                {
                    BuildTopLevel("Mandatory Documents", answer, offered.Where(r => r.Mandatory).ToList()),
                    BuildTopLevel("Optional Documents To Update", answer, offered.Where(r => !r.Mandatory).ToList())
                };
                // Empty rather than "0" when nothing is offered.
                AvailableUpdatesCount = offered.Count > 0 ? offered.Count.ToString() : string.Empty;

                LastUpdateCheckDate = DateTime.Now;
                // Reloads after the deletes and metadata changes, then rebuilds the update view
                // and the unread counts.
                documentService.ResetDocuments();
                DisplayUpdates();
                SetUnreadCountNotifications();
                return true;
            }
            catch (Exception e)
            {
                // Any failure, including a malformed body, sets HasErrored and returns false;
                // lists replaced before the throw stay replaced.
                HasErrored = true;
                loggerFacade.LogException(e, "Update check failed");
                return false;
            }
            finally
            {
                CheckingForUpdates = false;
            }
        }

        /// <summary>
        /// Turns the answer's {"groups":[..],"documents":[..]} tree into response objects, each
        /// document linked to its group.
        /// </summary>
        private void ReadResponseTree(JObject node, HGroupDocumentResponse parent, List<HDocumentResponse> documents, Func<HDocumentResponse, bool> keep = null)
        {
            // Documents at this level are read before the groups, and each group's content is read
            // recursively.
            foreach (JObject doc in node["documents"]?.OfType<JObject>() ?? Enumerable.Empty<JObject>())
            {
                var response = new HDocumentResponse
                {
                    JSON = doc.ToString(Formatting.None),
                    Owner = userService.CurrentUserId,
                    SizeInBytes = doc["sizeInBytes"]?.Value<long?>() ?? 0,
                    UpdateFileName = doc["updateFileName"]?.Value<string>() ?? "content.vff",
                    Parent = parent
                };
                // A document rejected by keep is neither attached to its group nor collected.
                if (keep != null && !keep(response))
                {
                    continue;
                }
                parent?.AddDocument(response);
                documents.Add(response);
            }

            foreach (JObject groupNode in node["groups"]?.OfType<JObject>() ?? Enumerable.Empty<JObject>())
            {
                // The group's stored JSON is a copy without its child groups and documents, so it
                // holds only the group's own fields.
                var plain = (JObject)groupNode.DeepClone();
                plain.Remove("groups");
                plain.Remove("documents");
                var group = new HGroupDocumentResponse { JSON = plain.ToString(Formatting.None), Owner = userService.CurrentUserId, Parent = parent };
                var before = documents.Count;
                ReadResponseTree(groupNode, group, documents, keep);
                // With a filter, a group is attached only when some document below it was kept.
                // For example, a group whose two documents are both rejected is dropped. Without a
                // filter every group is attached, including empty ones.
                if (documents.Count > before || keep == null)
                {
                    // When parent is null the group is attached to nothing; its documents still
                    // point to it through Parent.
                    parent?.AddGroup(group);
                }
            }
        }

        /// <summary>
        /// A top-level header holding the chosen documents in their own copy of the group tree.
        /// </summary>
        private HTopLevelGroupResponse BuildTopLevel(string name, JObject answer, List<HDocumentResponse> chosen)
        {
            // Documents are selected by their code followed by their revision.
            var keys = new HashSet<string>(chosen.Select(c => c.Code + c.RevisionId));
            var root = new HGroupDocumentResponse();
            // The throwaway list only collects the parsed copies; the tree built under root is
            // what is used.
            ReadResponseTree(answer, root, new List<HDocumentResponse>(), r => keys.Contains(r.Code + r.RevisionId));

            // The tree's documents are copies; the offered objects stay the ones downloaded.
            var top = new HTopLevelGroupResponse(name, false);
            foreach (var group in root.Groups)
            {
                // Parent is cleared so that RemoveFromUpdateTree finds this group's holder through
                // HAvailableUpdates rather than through the temporary root.
                group.Parent = null;
                ReplaceCopies(group, chosen);
                top.AddGroup(group);
            }
            foreach (var doc in root.Documents)
            {
                // Loose documents are swapped for the offered objects, whose UIParent becomes the
                // header so that a later install can remove them from this tree.
                var original = chosen.First(c => c.Code == doc.Code && c.RevisionId == doc.RevisionId);
                original.UIParent = top;
                top.AddDocument(original);
            }
            return top;
        }

        /// <summary>
        /// Swaps each parsed copy for the offered object with the same code and revision, at every
        /// level. Progress and install state are therefore shown on the objects the queues hold,
        /// and UIParent records where each one sits.
        /// </summary>
        private void ReplaceCopies(HGroupDocumentResponse group, List<HDocumentResponse> chosen)
        {
            foreach (var copy in group.Documents)
            {
                var original = chosen.First(c => c.Code == copy.Code && c.RevisionId == copy.RevisionId);
                group.RemoveDocument(copy);
                group.AddDocument(original);
                original.UIParent = group;
            }
            foreach (var child in group.Groups)
            {
                ReplaceCopies(child, chosen);
            }
        }

        public IList<IDocumentResponse> GetInstalledDocuments()
        {
            // Reads the store, not the cache, for the current user. Branding is skipped, and only
            // documents whose Contents is an HDocumentResponse are kept.
            return documentService.GetSavedHDocuments(userService.CurrentUserId)
                .Where(d => !d.IsBranding())
                .Select(d => d.Contents as HDocumentResponse)
                .Where(r => r != null)
                .Cast<IDocumentResponse>()
                .ToList();
        }

        public (List<HGroupDocumentResponse> groups, List<HDocumentResponse> documents) GetRootGroupsAndDocuments(IEnumerable<IDocumentResponse> responses)
        {
            var documents = responses.OfType<HDocumentResponse>().ToList();
            var groupMap = GroupHDocuments(documents);
            // Loose documents are those with no parent group.
            return (FlattenAndSortHGroups(groupMap), documents.Where(d => d.Parent == null).ToList());
        }

        public ObservableCollection<IHGroupResponse> CreateHInstallData(List<HGroupDocumentResponse> groups, List<HDocumentResponse> documents, string name)
        {
            // A null name gives "Installed Documents"; this header is marked as belonging to the
            // installs tab.
            var top = new HTopLevelGroupResponse(name ?? "Installed Documents", true);
            top.AddGroupRange(groups);
            top.AddDocumentRange(documents);
            // Also replaces allInstalls, the unfiltered tree that HandleUpdateFilterCommand
            // filters from.
            return allInstalls = new ObservableCollection<IHGroupResponse> { top };
        }

        /// <summary>
        /// A copy of the tree holding only the documents that pass the filter, and the groups above
        /// them; the documents are the tree's own, the groups copies.
        /// </summary>
        private ObservableCollection<IHGroupResponse> FilterTree(IEnumerable<IHGroupResponse> tree, Func<object, bool> filter, bool installsActive)
        {
            var filtered = new ObservableCollection<IHGroupResponse>();
            foreach (var top in tree)
            {
                // Each header is copied under the same name. Its documents are the originals that
                // pass the filter, and its groups are pruned copies.
                var copy = new HTopLevelGroupResponse(top.Name, installsActive);
                copy.AddGroupRange(top.Groups.Select(g => FilterGroup(g, filter)).Where(g => g != null).ToList());
                copy.AddDocumentRange(top.Documents.Where(d => filter(d)).ToList());
                filtered.Add(copy);
            }
            return filtered;
        }

        private HGroupDocumentResponse FilterGroup(HGroupDocumentResponse group, Func<object, bool> filter)
        {
            // The copy keeps the original's Parent, so it points into the unfiltered tree, not
            // into the filtered copy.
            var copy = new HGroupDocumentResponse { Id = group.Id, Owner = group.Owner, JSON = group.JSON, Parent = group.Parent, id = group.id };
            group.Documents.Where(d => filter(d)).ToList().ForEach(copy.AddDocument);
            group.Groups.Select(g => FilterGroup(g, filter)).Where(g => g != null).ToList().ForEach(copy.AddGroup);
            // Returns null when no document passed and no child group survived, so the caller
            // drops the group.
            return copy.Documents.Count + copy.Groups.Count > 0 ? copy : null;
        }

        public List<HDocumentResponse> GetFilteredUpdates()
        {
            return currentFiltered.Where(FilterUpdates).ToList();
        }

        public void HandleUpdateFilterCommand()
        {
            // With no filter text the unfiltered trees are shown: updates as a new collection
            // holding the same headers, and installs as the very same collection.
            HUpdates = string.IsNullOrEmpty(UpdateFilter) ? new ObservableCollection<IHGroupResponse>(HAvailableUpdates) : FilterTree(HAvailableUpdates, FilterUpdates, false);
            HInstalls = string.IsNullOrEmpty(InstallFilter) ? allInstalls : FilterTree(allInstalls, FilterInstalls, true);
            // found decides which event fires for the active tab, while both empty-state flags are
            // always refreshed.
            var found = IsInstallsActive ? currentInstallFiltered.Count(FilterInstalls) : currentFiltered.Count(FilterUpdates);
            ShowNoDocuments = currentFiltered.Count(FilterUpdates) == 0;
            ShowNoInstallDocuments = currentInstallFiltered.Count(FilterInstalls) == 0;
            if (found == 0)
            {
                NoUpdatesFoundAfterFilter?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                UpdatesFoundAfterFilter?.Invoke(this, EventArgs.Empty);
            }
        }

        public void DisplayReleventUpdates()
        {
            if (IsInstallsActive)
            {
                DisplayInstalls();
            }
            else
            {
                DisplayUpdates();
            }
        }

        public void GetAllUpdatesForDisplay() => DisplayUpdates();

        public void GetAllInstallationsForDisplay() => DisplayInstalls();

        public bool IsInstalled(IDocumentResponse response)
        {
            // Reads the store on every call and matches on both code and revision.
            return documentService.GetSavedHDocuments(userService.CurrentUserId).Any(d => d.Code == response.Code && d.RevisionId == response.RevisionId);
        }

        public string InstallLabel(IDocumentResponse response)
        {
            // The checks run in order: a running download shows Cancel, an installed row on the
            // installs tab shows Delete, and otherwise the action decides. An unknown action shows
            // Install.
            if (response.DownloadStarted)
            {
                return "Cancel";
            }
            if (IsInstallsActive && IsInstalled(response))
            {
                return "Delete";
            }
            switch (response.Action)
            {
                case DocunetConstants.DeleteFlag:
                    return "Delete";
                case DocunetConstants.UpdateFlag:
                    return "Update";
                case DocunetConstants.MetadataFlag:
                    return "Auto Update";
                default:
                    return "Install";
            }
        }
        #endregion

        #region Downloads and installs
        public void SetDownloadAll()
        {
            // Marks rows as started without queuing them. IsDelete is taken from the label before
            // DownloadStarted is set, because a started row would be labelled Cancel.
            foreach (var response in Updates.Where(u => !u.NoDocumentsPresent))
            {
                response.IsDelete = InstallLabel(response).StartsWith("Delete");
                response.DownloadStarted = true;
                response.NotifyInstall();
            }
        }

        public void TriggerAllDownloads() => HandleRequestAllUpdates();

        public void TriggerUpdateAllMandatoryDownloads() => HandleRequestAllMandatoryUpdates();

        public async void TriggerMandatoryReadAndSignDownloads()
        {
            // Marks as started the mandatory-read rows not yet installed, then hands them to
            // PerformDownloads.
            foreach (var response in Updates.Where(u => !u.NoDocumentsPresent && u.MandatoryRead && !IsInstalled(u)).ToList())
            {
                response.DownloadStarted = true;
                response.NotifyInstall();
            }
            await PerformDownloads();
        }

        /// <summary>
        /// Puts a started item on the shortest of the download queues.
        /// </summary>
        public void BuildUpdateData(IDocumentResponse response)
        {
            lock (installGate)
            {
                // An item already in progress or already queued is ignored, so repeated starts do
                // not queue it twice.
                if (activeDownloads.Contains(response) || DownloadDistribution.Any(slot => slot.Contains(response)))
                {
                    return;
                }
                // Queues are created on demand up to the limit. Example: three starts in a row
                // create three queues with one item each, and a fourth goes to the first shortest
                // one in list order.
                if (DownloadDistribution.Count < MaxDownloadSlots)
                {
                    DownloadDistribution.Add(new List<IDocumentResponse>());
                }
                DownloadDistribution.OrderBy(slot => slot.Count).First().Add(response);
            }
        }

        /// <summary>
        /// Works one download queue: deletes, metadata changes, downloads and installs, one by one.
        /// </summary>
        public async Task InstallUpdates(UserProfile user, List<IDocumentResponse> distribution, HttpClient httpClient, ITokenService tokens)
        {
            lock (installGate)
            {
                // Counted under the lock so that only the last task to finish does the final
                // cleanup.
                runningInstalls++;
            }
            // The property is set on the main thread for binding, and the field is also set
            // directly so that reads on this thread see true at once.
            Device.BeginInvokeOnMainThread(() => InstallingUpdates = true);
            installingUpdates = true;
            DownloadingUpdates = true;
            try
            {
                while (true)
                {
                    IDocumentResponse response;
                    lock (installGate)
                    {
                        // A row started while installs run was not queued (PerformDownloads queues
                        // only when nothing installs): an emptied queue takes it up, once.
                        response = distribution.FirstOrDefault() ?? Updates.ToList().FirstOrDefault(u =>
                            u.NoDocumentsPresent == false && u.DownloadStarted && !activeDownloads.Contains(u) && !DownloadDistribution.Any(slot => slot.Contains(u)));
                        // Null means the queue is empty and no unqueued started row is left, so
                        // the loop ends.
                        if (response == null)
                        {
                            break;
                        }
                        distribution.Remove(response);
                        // A row cancelled after it was queued has DownloadStarted false; it is
                        // skipped, having already been taken off the queue.
                        if (!response.DownloadStarted)
                        {
                            continue;
                        }
                        // Marked active under the same lock as the pick, so another loop cannot
                        // pick the same item.
                        activeDownloads.Add(response);
                    }

                    // The token source is kept per item by the token service, so
                    // CancelAllDownloads can cancel this exact item.
                    var token = tokens.GetTokenSource(response).Token;
                    var done = await InstallOneAsync(response, token);
                    // Cleared whatever the outcome, so the row shows its normal label again.
                    response.DownloadStarted = false;
                    lock (installGate)
                    {
                        activeDownloads.Remove(response);
                    }
                    response.NotifyInstall();
                    if (done)
                    {
                        // Successful items leave the flat lists and the tree on the main thread,
                        // which owns the bound collections.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            AvailableUpdates.Remove(response);
                            // The next pass of an install loop copies Updates under this lock.
                            lock (installGate)
                            {
                                Updates.Remove(response);
                            }
                            RemoveFromUpdateTree(response);
                        });
                    }
                    else if (!token.IsCancellationRequested)
                    {
                        HasErrored = true;
                    }
                }
            }
            finally
            {
                bool last;
                lock (installGate)
                {
                    // Only the last task removes emptied queues, so a queue another task is still
                    // draining stays. Non-empty queues are kept for the next run.
                    last = --runningInstalls == 0;
                    if (last)
                    {
                        DownloadDistribution.RemoveAll(slot => slot.Count == 0);
                    }
                }
                if (last)
                {
                    // Reloads the cached documents once, after all queues are done.
                    documentService.ResetDocuments();
                    DownloadingUpdates = false;
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        AvailableUpdatesCount = AvailableUpdates.Count > 0 ? AvailableUpdates.Count.ToString() : string.Empty;
                        InstallingUpdates = false;
                        // Carries whether any item failed during the run.
                        eventAggregator.GetEvent<PerformDownloadsFinallyEvent>().Publish(HasErrored);
                        // The installs page fades its list out and shows "Reloading installs";
                        // the new list brings it back once the fade is over.
                        if (IsInstallsActive)
                        {
                            await Task.Delay(500);
                            DisplayInstalls();
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Takes an installed item out of the update tree (and groups left empty), and has the
        /// page drop its node along the path top-level group, groups, document.
        /// </summary>
        private void RemoveFromUpdateTree(IDocumentResponse response)
        {
            // Only items placed by BuildTopLevel have a UIParent; anything else leaves the tree
            // untouched.
            if (!(response is HDocumentResponse document) || document.UIParent == null)
            {
                return;
            }
            // The path is built upward by inserting at the front. Example: header T, group G1,
            // group G2, document D gives the path T, G1, G2, D.
            var path = new List<IHGroupResponse> { document };
            var node = document.UIParent;
            node.RemoveDocument(document);
            while (node is HGroupDocumentResponse group)
            {
                path.Insert(0, group);
                // A group whose Parent was cleared finds its holder as the header that lists it.
                var parent = (IHGroupResponse)group.Parent ?? HAvailableUpdates.FirstOrDefault(t => t.Groups.Contains(group));
                // Groups left empty are detached as the climb passes them, so a whole chain of
                // emptied groups goes in one call. They stay in the path, so the page can drop the
                // highest node.
                if (group.Documents.Count == 0 && group.Groups.Count == 0)
                {
                    parent?.RemoveGroup(group);
                }
                node = parent;
            }
            // Published only when the climb ended at a holder that is not a group, normally the
            // header.
            if (node != null)
            {
                path.Insert(0, node);
                eventAggregator.GetEvent<RemoveUpdateNodeEvent>().Publish(path);
            }
            // Each header refreshes its install state after the removal.
            HAvailableUpdates.ForEach(top => top.NotifyInstall());
        }

        private async Task<bool> InstallOneAsync(IDocumentResponse response, CancellationToken token)
        {
            try
            {
                // Handles deletes the user chose through a Delete label (IsDelete) as well as
                // deletes sent by the server.
                if (response.IsDelete || response.Action == DocunetConstants.DeleteFlag)
                {
                    response.Report(new DownloadBytesProgress(0, 0, true));
                    return await DeleteInstalledDocumentAsync(response);
                }

                if (response.Action == DocunetConstants.MetadataFlag)
                {
                    // A metadata change succeeds when the manual service returns a result; nothing
                    // is downloaded.
                    return docunetManualService.AddOrUpdateDocument(response) != null;
                }

                response.Report(new DownloadBytesProgress());
                var file = await docunetManualService.DownloadDocumentAsync(response, token);
                // A missing file or a cancel during the download is reported with the token and
                // returns false.
                if (file == null || token.IsCancellationRequested)
                {
                    response.Report(new DownloadBytesProgress(token));
                    return false;
                }

                // Open tabs of the document are closed before the downloaded file is installed.
                await CloseOpenDocumentTabs(response);
                var installed = await docunetManualService.InstallDocumentAsync(response, file, token);
                // Reports the download as finished, with an error flag when the install failed.
                response.Report(new DownloadBytesProgress(true, !installed));
                return installed;
            }
            catch (OperationCanceledException) when (token.IsCancellationRequested)
            {
                response.Report(new DownloadBytesProgress(token));
                return false;
            }
            catch (Exception e)
            {
                loggerFacade.LogException(e, "Install of " + response.Code + " failed");
                response.Report(new DownloadBytesProgress(false, true));
                return false;
            }
        }

        /// <summary>
        /// Removes an installed document: its tabs, files, records and empty groups, with a delete
        /// history entry.
        /// </summary>
        private async Task<bool> DeleteInstalledDocumentAsync(IDocumentResponse response)
        {
            // Matches every installed revision of the code, not only the revision in the response.
            var installed = documentService.GetSavedHDocuments(userService.CurrentUserId).Where(d => d.Code == response.Code).ToList();
            foreach (var document in installed)
            {
                await CloseOpenDocumentTabs(document.Response);
                // A failure to delete the revision files is logged, and the tabs' closing, history
                // entry and records still go ahead.
                try
                {
                    var revision = await docunetManualService.GetRevisionFolderAsync(document);
                    if (revision != null)
                    {
                        await revision.DeleteAsync();
                    }
                }
                catch (Exception e)
                {
                    loggerFacade.LogException(e, "Could not delete the files of " + document.Code);
                }
                docunetManualService.AddDeletedDocumentToUpdateHistory(document);
                // The parent group is read before Remove so that empty groups can be pruned
                // afterwards.
                var parent = (document.Contents as HDocumentResponse)?.Parent as HGroupDocumentResponse;
                documentService.Remove(document);
                RemoveEmptyGroups(parent);
                eventAggregator.GetEvent<DocumentDeleteEvent>().Publish((document.Code, document.Group));
            }
            // Reloads and returns true even when no installed document matched.
            documentService.ResetDocuments();
            return true;
        }

        private void RemoveEmptyGroups(HGroupDocumentResponse group)
        {
            while (group != null)
            {
                var id = group.Id;
                // A group counts as in use when any stored document or group of the current user
                // has it as parent by Id. Pruning stops at the first group in use, so that group
                // and all its ancestors are kept.
                var used = documentService.GetSavedHDocuments(userService.CurrentUserId).Any(d => (d.Contents as HDocumentResponse)?.Parent?.Id == id)
                    || documentService.GetHGroupResponses(userService.CurrentUserId).Any(g => g.Parent?.Id == id);
                if (used)
                {
                    return;
                }
                var parent = group.Parent as HGroupDocumentResponse;
                documentService.Remove(group);
                group = parent;
            }
        }

        public void CancelAllDownloads(bool isSleep = false)
        {
            // Records whether the stop was for sleep; ResumeDownloadsFromSleep runs a new check
            // only when this is set.
            IsSleepActivate = isSleep;
            lock (installGate)
            {
                // Queues are emptied in place under the lock, so running loops find nothing more
                // to take from them.
                foreach (var slot in DownloadDistribution)
                {
                    slot.Clear();
                }
            }
            // Snapshots the started rows in both lists. Each gets its token cancelled and its
            // source destroyed, then shows its normal label.
            foreach (var response in Updates.Concat(AvailableUpdates).Where(u => u.DownloadStarted).ToList())
            {
                tokenService.GetTokenSource(response).Cancel();
                tokenService.DestroyTokenSource(response);
                response.DownloadStarted = false;
                response.NotifyInstall();
            }
        }

        public async Task<bool> ResumeDownloadsFromSleep()
        {
            if (!IsSleepActivate)
            {
                return false;
            }
            IsSleepActivate = false;
            // Resuming does not requeue the cancelled items; it runs a fresh update check without
            // reloading documents first.
            return await GetAllUpdates(false);
        }

        private async void HandleOnResume()
        {
            // The handler catches everything so that a failure does not escape the event callback.
            try
            {
                await ResumeDownloadsFromSleep();
            }
            catch (Exception e)
            {
                loggerFacade.LogException(e, "Resume failed");
            }
        }

        public Task CloseOpenDocumentTabs(IDocumentResponse update, string currentDeviceID = null, bool activate = true, bool create = true)
        {
            // A null update completes at once.
            if (update == null)
            {
                return Task.CompletedTask;
            }
            // Completes once the main-thread close has run, whether it succeeded or logged a
            // failure, so awaiting callers continue after the tabs are closed.
            var done = new TaskCompletionSource<bool>();
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    tabService.CloseDocumentTabIfOpen(update.Code, update.RevisionId);
                }
                catch (Exception e)
                {
                    loggerFacade.LogException(e, "Could not close the tabs of " + update.Code);
                }
                done.TrySetResult(true);
            });
            return done.Task;
        }

        public async Task UpdateBranding()
        {
            try
            {
                var branding = documentService.GetBranding();
                // lastUpdatedDate is empty when no branding is installed or when it has no
                // response.
                var last = branding?.Response?.LastUpdate.ToString() ?? string.Empty;
                var url = new Uri(new Uri(PubHubEndPoint), DocunetConstants.PubHubBrandingUri + "?lastUpdatedDate=" + Uri.EscapeDataString(last)).ToString();
                var body = await networkService.GetAsync(url, CancellationToken.None, User);
                if (string.IsNullOrEmpty(body))
                {
                    return;
                }

                var answer = JObject.Parse(body);
                var action = answer["action"]?.Value<string>();
                // With branding installed, an answer without an action means no change. Without
                // branding, any answer is installed.
                if (string.IsNullOrEmpty(action) && branding != null)
                {
                    return;
                }

                var fileUrl = answer["url"]?.Value<string>();
                // The file url is taken out before the answer becomes the record's JSON.
                answer.Remove("url");
                var response = new HDocumentResponse
                {
                    JSON = answer.ToString(Formatting.None),
                    Owner = userService.CurrentUserId,
                    SizeInBytes = answer["sizeInBytes"]?.Value<long?>() ?? 0,
                    UpdateFileName = "branding.vff"
                };
                var file = await networkService.GetFileAsync(fileUrl, CancellationToken.None, User, response);
                // Documents are reloaded only when the download and the install both succeeded.
                if (file != null && await docunetManualService.InstallDocumentAsync(response, file))
                {
                    documentService.ResetDocuments();
                }
            }
            catch (Exception e)
            {
                loggerFacade.LogException(e, "Branding update failed");
            }
        }

        public async Task<bool> RemoveProfileAsync(UserProfile profile)
        {
            try
            {
                // The endpoint comes from the given profile, which need not be the current user.
                var endPoint = string.IsNullOrEmpty(profile.MobileEndPoint) ? profile.EndPoint : profile.MobileEndPoint;
                var url = new Uri(new Uri(endPoint), DocunetConstants.DeleteProfileUri).ToString();
                var body = await networkService.PostAsync(url, new[] { new KeyValuePair<string, string>("udid", profile.DeviceID) }, CancellationToken.None, profile);
                // True only when the body parses and its success field is true; a missing field
                // counts as false.
                return !string.IsNullOrEmpty(body) && (JObject.Parse(body)["success"]?.Value<bool>() ?? false);
            }
            catch (Exception e)
            {
                loggerFacade.LogException(e, "Profile removal failed on the server");
                return false;
            }
        }

        public void DeleteMissingDocument(HDocument document)
        {
            // Hierarchical documents get a delete history entry before removal; the CrewNet
            // variant below only removes.
            docunetManualService.AddDeletedDocumentToUpdateHistory(document);
            documentService.Remove(document);
        }

        public void DeleteMissingCrewNetDocument(CrewNetDocument document)
        {
            documentService.Remove(document);
        }

        public void SetUnreadCountNotifications()
        {
            // Example: 2 unread mandatory documents and 3 unread notices give 5, shown as "5". A
            // total of 0 shows as an empty label.
            NumberUnreadDocuments = documentService.GetMandatoryReadAndSignCount() + documentService.GetCrewNetUnReadDocumentsCount();
            UnreadDocumentsCount = NumberUnreadDocuments > 0 ? NumberUnreadDocuments.ToString() : string.Empty;
            UpdateApplicationBadge();
        }

        public void UpdateApplicationBadge()
        {
            loggerFacade.LogWithExtra("Badge", new Dictionary<string, string> { { "unread", NumberUnreadDocuments.ToString() }, { "updates", AvailableUpdatesCount } }, Category.Debug, Priority.Low);
        }
        #endregion

        #region CrewNet
        public void GetCrewNetUpdatesNoWait(bool notifyFailure = false)
        {
            // Runs on the thread pool without waiting; the result is discarded.
            Task.Run(() => GetCrewnetUpdatesAsync(notifyFailure));
        }

        /// <summary>
        /// Fetches the notice list and stores each new or changed notice with its PDF. Only runs
        /// when the stored CrewNet licence check said "yes".
        /// </summary>
        public async Task<bool> GetCrewnetUpdatesAsync(bool notifyFailure = false)
        {
            var user = User;
            // Requires a signed-in user, a CrewNet status of "yes" in any letter case, and a
            // CrewNet endpoint.
            if (user == null || !string.Equals(user.CrewNetDeviceStatus, "yes", StringComparison.OrdinalIgnoreCase) || string.IsNullOrEmpty(user.CrewNetMobileEndPoint))
            {
                return false;
            }

            try
            {
                await SubmitPendingCrewNetDocuments(notifyFailure);

                var body = await networkService.GetAsync(user.CrewNetMobileEndPoint + DocunetConstants.CrewNetUri, CancellationToken.None, user);
                if (string.IsNullOrEmpty(body))
                {
                    return false;
                }

                // A missing notices array gives an empty list, which makes every stored notice
                // count as expired below.
                var notices = JObject.Parse(body)["notices"]?.ToObject<List<CrewNetDocumentResponse>>() ?? new List<CrewNetDocumentResponse>();
                var owner = userService.CurrentUserId;
                var stored = documentService.GetSavedCrewNetDocuments(owner);

                foreach (var notice in notices)
                {
                    notice.Owner = owner;
                    // Notices are matched by id. A new notice or a changed revision downloads its
                    // PDF, and the record is then read back from the store.
                    var existing = stored.FirstOrDefault(d => d.id == notice.id);
                    if (existing == null || existing.RevisionId != notice.RevisionId)
                    {
                        await docunetManualService.InstallCrewNetDocumentPDF(user.CrewNetMobileEndPoint + DocunetConstants.CrewNetUpdateUri + notice.id, notice);
                        existing = documentService.GetSavedCrewNetDocuments(owner).FirstOrDefault(d => d.id == notice.id);
                    }

                    // A receipt the server already holds marks the notice read and synced here too.
                    if (existing != null && !string.IsNullOrEmpty(notice.dateRead) && string.IsNullOrEmpty(existing.dateRead))
                    {
                        existing.dateRead = notice.dateRead;
                        existing.noticeSynced = true;
                        documentService.SaveDocument(existing);
                    }
                }

                // Stored notices no longer in the server's list are deleted together with their
                // files and tabs.
                foreach (var expired in stored.Where(d => notices.All(n => n.id != d.id)))
                {
                    await DeleteCrewNetDocument(expired);
                }

                documentService.ResetDocuments();
                SetUnreadCountNotifications();
                return true;
            }
            catch (Exception e)
            {
                loggerFacade.LogException(e, "CrewNet update failed");
                if (notifyFailure)
                {
                    // The alert is shown on the main thread, and only when the caller asked to be
                    // told about failures.
                    Device.BeginInvokeOnMainThread(async () => await pageDialogService.DisplayAlertAsync("CrewNet", "Notices could not be updated", "OK"));
                }
                return false;
            }
        }

        public async Task DeleteCrewNetDocument(CrewNetDocument crewNetDocument)
        {
            await CloseOpenDocumentTabs(crewNetDocument.Response);
            await docunetManualService.DeleteExpiredCrewNetPdfFile(crewNetDocument.id);
            documentService.Remove(crewNetDocument);
        }

        public async Task<int> ResetCrewNetDocuments()
        {
            var notices = documentService.GetSavedCrewNetDocuments(userService.CurrentUserId);
            foreach (var notice in notices)
            {
                await DeleteCrewNetDocument(notice);
            }
            documentService.ResetDocuments();
            SetUnreadCountNotifications();
            // Returns how many notices were deleted.
            return notices.Count;
        }
        #endregion

        #region Generic API queue
        private async Task<IFolder> GetQueueFolderAsync(bool usage)
        {
            IFolder common = await storageService.GetContextualFolderAsync(storageService.CommonStorageDirectory);
            IFolder queue = await common.CreateFolderAsync(@"GenericApiQueue", CreationCollisionOption.OpenIfExists);
            // Usage calls sit in a UsageQueue folder inside the main queue folder. Reading the
            // main folder's files does not include them.
            return usage ? await queue.CreateFolderAsync("UsageQueue", CreationCollisionOption.OpenIfExists) : queue;
        }

        public Task AddGenericApiRequest(string identifier, JObject content)
        {
            return AddGenericApiRequest(JObject.FromObject(new CallAPI { Identifier = identifier, Content = content }));
        }

        /// <summary>
        /// Writes the call to the queue folder (usage calls to UsageQueue); ProcessGenericApiQueue
        /// sends it.
        /// </summary>
        public async Task AddGenericApiRequest(JObject handlerJson)
        {
            var identifier = handlerJson["identifier"]?.Value<string>();
            // Only an identifier of exactly "usage" goes to the usage folder.
            var folder = await GetQueueFolderAsync(identifier == "usage");
            var call = new GenericApiCall { HandlerJson = handlerJson, CreationDate = DateTime.Now, Attempts = 0, Message = string.Empty };
            // The name starts with the UTC ticks padded to 20 digits, so ordinal name order is
            // creation order, and the GUID keeps names apart within one tick. Example: ticks
            // 637000000000000000 give a name starting "00637000000000000000-".
            var file = await folder.CreateFileAsync($"{DateTime.UtcNow.Ticks:D20}-{Guid.NewGuid():N}.json", CreationCollisionOption.GenerateUniqueName);
            await file.WriteAllTextAsync(JsonConvert.SerializeObject(call));
            // The count includes both folders.
            MessagesInQueue = await GetGenericMessagesInQueueCount(true);
        }

        public async Task<int> GetGenericMessagesInQueueCount(bool includeUsage)
        {
            var count = (await (await GetQueueFolderAsync(false)).GetFilesAsync()).Count;
            if (includeUsage)
            {
                count += (await (await GetQueueFolderAsync(true)).GetFilesAsync()).Count;
            }
            return count;
        }

        /// <summary>
        /// Sends the queued calls in order. A sent call is removed; a failed one counts an attempt
        /// and is dropped after MaxGenericApiAttempts.
        /// </summary>
        public async Task ProcessGenericApiQueue(bool sendUsage)
        {
            // A zero wait returns false at once when another run holds the gate, and this call
            // then does nothing. The gate is released only by the finally of the run that took it.
            if (!await queueGate.WaitAsync(0))
            {
                return;
            }
            try
            {
                var files = (await (await GetQueueFolderAsync(false)).GetFilesAsync()).ToList();
                if (sendUsage)
                {
                    files.AddRange(await (await GetQueueFolderAsync(true)).GetFilesAsync());
                }
                // Both folders are merged and sorted by name, so usage calls and other calls go
                // out interleaved in creation order.
                files = files.OrderBy(f => f.Name, StringComparer.Ordinal).ToList();
                if (files.Count == 0)
                {
                    // On an empty queue the finally still recounts and releases the gate.
                    return;
                }

                SendingQueuedMessages?.Invoke(this, files.Count);
                var current = 0;
                foreach (var file in files)
                {
                    // Current counts from 1 up to Total.
                    SendingQueuedMessage?.Invoke(this, new MessageProgress { Total = files.Count, Current = ++current });
                    GenericApiCall call = null;
                    try
                    {
                        call = JsonConvert.DeserializeObject<GenericApiCall>(await file.ReadAllTextAsync());
                    }
                    catch (Exception e)
                    {
                        loggerFacade.LogException(e, "Unreadable queued api message " + file.Name);
                    }
                    // Unreadable files, or files with no handler, are deleted without being sent.
                    if (call?.HandlerJson == null)
                    {
                        await file.DeleteAsync();
                        continue;
                    }

                    var request = ((JToken)call.HandlerJson).ToObject<CallAPI>();
                    // When offline no request is made, and the call counts as a failed attempt.
                    var response = networkService.CheckConnectivity() ? await PostGenericApiAsync(request) : null;
                    ProcessGenericApiResponse(call, request, response);

                    // Deleted on success or once the attempts reach the limit; otherwise rewritten
                    // with the new count and message. Example: a call that fails for the fifth
                    // time has Attempts 5 here and is dropped.
                    if ((response?.Success ?? false) || call.Attempts >= MaxGenericApiAttempts)
                    {
                        await file.DeleteAsync();
                    }
                    else
                    {
                        await file.WriteAllTextAsync(JsonConvert.SerializeObject(call));
                    }
                }
            }
            catch (Exception e)
            {
                loggerFacade.LogException(e, "Failed to process the api queue");
            }
            finally
            {
                // Recounts both folders and releases the gate even after an error.
                MessagesInQueue = await GetGenericMessagesInQueueCount(true);
                queueGate.Release();
            }
        }

        /// <summary>
        /// POSTs one call to {PubHub}/api/device/{identifier}; null when it could not be sent.
        /// </summary>
        public async Task<GenericApiResponse> PostGenericApiAsync(CallAPI requestObj)
        {
            try
            {
                // The identifier is escaped into the last path segment, and a null identifier
                // becomes empty.
                var url = new Uri(new Uri(PubHubEndPoint), DocunetConstants.GenericDeviceUri + "/" + Uri.EscapeDataString(requestObj.Identifier ?? string.Empty)).ToString();
                var body = await networkService.PostAsync(url, new[]
                {
                    new KeyValuePair<string, string>("udid", User.DeviceID),
                    new KeyValuePair<string, string>("content", JsonConvert.SerializeObject(requestObj))
                }, CancellationToken.None, User);
                // An empty body gives null, which the queue treats as not sent.
                return string.IsNullOrEmpty(body) ? null : JsonConvert.DeserializeObject<GenericApiResponse>(body);
            }
            catch (Exception e)
            {
                loggerFacade.LogException(e, "Generic api call failed");
                return null;
            }
        }

        public void ProcessGenericApiResponse(GenericApiCall apiCall, CallAPI request, GenericApiResponse genericResponse)
        {
            if (genericResponse?.Success ?? false)
            {
                HandleGenericResponse(apiCall, genericResponse, request.Identifier);
            }
            else
            {
                // Keeps the server's message when there is one, otherwise "not sent".
                apiCall.Message = genericResponse?.Message ?? "not sent";
                HandleGenericResponseFailed(apiCall, request);
            }
        }

        public void HandleGenericResponse(GenericApiCall apiCall, GenericApiResponse genericResponse, string identifier = null)
        {
            loggerFacade.LogWithExtra("Generic api message sent", new Dictionary<string, string> { { "identifier", identifier ?? string.Empty }, { "attempts", apiCall.Attempts.ToString() } }, Category.Info, Priority.Low);
        }

        public void HandleGenericResponseFailed(GenericApiCall apiCall, CallAPI request)
        {
            // The queue checks this count against MaxGenericApiAttempts straight after this call.
            apiCall.Attempts++;
            loggerFacade.LogWithExtra("Generic api message failed", new Dictionary<string, string>
            {
                { "identifier", request.Identifier ?? string.Empty }, { "attempts", apiCall.Attempts.ToString() },
                { "dropped", (apiCall.Attempts >= MaxGenericApiAttempts).ToString() }
            }, Category.Warn, Priority.Medium);
        }
        #endregion
    }
}
