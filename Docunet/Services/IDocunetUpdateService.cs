/*
 * Declares the update hub that screens bind to. It checks the server for updates, filters and
 * lists available and installed responses, downloads and installs them, and handles CrewNet
 * documents. It also keeps a queue of generic API messages, sends them and reports progress
 * through events. Counts, flags and observable collections are exposed as properties for binding.
 * Prism DelegateCommands trigger filter changes, install attempts and update checks. Separate
 * events mark when an update check starts, completes, errors or runs deletes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using Docunet.Model;
using Docunet.Model.AppData.Documents;
using Docunet.Model.Documents;
using Newtonsoft.Json.Linq;
using Prism.Commands;
using Dordetro.Core.Model.AppData;
using Dordetro.Core.Model.Info;

namespace Docunet.Services {

    /// <summary>
    /// Service that handles updates from the server, installation of those updates,
    /// sending of messages including syncing annotations and recording updates
    /// </summary>
    public interface IDocunetUpdateService {
        event EventHandler InstallingUpdatesChanged;
        event PropertyChangedEventHandler PropertyChanged;
        event EventHandler UpdateCheckStarted;
        event EventHandler UpdateCheckCompleted;
        event EventHandler UpdateCheckErrored;
        event EventHandler UpdateCheckDeletesRunning;
        event EventHandler NoUpdatesFoundAfterFilter;
        event EventHandler UpdatesFoundAfterFilter;
        /// <summary>
        /// SendingQueuedMessages carries an int, SendingQueuedMessage a MessageProgress for each
        /// message, and PendingMessageChanged an int.
        /// </summary>
        event EventHandler<int> SendingQueuedMessages;
        event EventHandler<MessageProgress> SendingQueuedMessage;
        event EventHandler<int> PendingMessageChanged;

        DelegateCommand UpdateFilterCommand { get; }
        /// <summary>
        /// AttemptInstallCommand takes an untyped object parameter, while CheckUpdatesCommand needs
        /// the DocunetConfiguration to check against.
        /// </summary>
        DelegateCommand<object> AttemptInstallCommand { get; }
        DelegateCommand<DocunetConfiguration> CheckUpdatesCommand { get; }
        IList<string> FilterConditionItems { get; }

        int MessagesInQueue { get; }
        string SelectedCondition { get; }
        bool IsInstallsActive { get; set; }
        bool IsUpdatesActive { get; set; }
        /// <summary>
        /// AvailableUpdatesCount and UnreadDocumentsCount are strings, while NumberUnreadDocuments
        /// holds the int count.
        /// </summary>
        string AvailableUpdatesCount { get; set; }
        string UnreadDocumentsCount { get; set; }
        int NumberUnreadDocuments { get; set; }
        ObservableCollection<IDocumentResponse> AvailableUpdates { get; }
        ObservableCollection<IDocumentResponse> Updates { get; }
        ObservableCollection<IDocumentResponse> InstalledUpdates { get; }
        /// <summary>
        /// Group responses are kept in HUpdates and HInstalls, apart from the IDocumentResponse
        /// collections above.
        /// </summary>
        ObservableCollection<IHGroupResponse> HUpdates { get; }
        ObservableCollection<IHGroupResponse> HInstalls { get; }
        string UpdateFilter { get; set; }
        string InstallFilter { get; set; }
        bool InstallingUpdates { get; }
        bool DownloadingUpdates { get; }
        bool SendingMessagesPreUpdate { get; set; }
        string LastUpdateCheck { get; }
        DateTime LastUpdateCheckDate { get; set; }
        bool HasErrored { get; set; }
        bool ShowNoDocuments { get; set; }
        bool ShowNoInstallDocuments { get; set; }
        bool IsSleepActivate { get; set; }
        bool CheckingForUpdates { get; set; }

        DocunetWebViewService DocunetWebViewService { set; }

        void HandleUpdateFilterCommand();
        void UpdateApplicationBadge();
        /// <summary>
        /// currentDeviceID defaults to null; activate and create both default to true.
        /// </summary>
        Task CloseOpenDocumentTabs(IDocumentResponse update, string currentDeviceID = null, bool activate = true, bool create = true);
        void DisplayReleventUpdates();
        void GetAllUpdatesForDisplay();
        void GetAllInstallationsForDisplay();
        List<HDocumentResponse> GetFilteredUpdates();
        /// <summary>
        /// isSleep defaults to false; ResumeDownloadsFromSleep is the matching call on wake.
        /// </summary>
        void CancelAllDownloads(bool isSleep = false);
        Task<bool> ResumeDownloadsFromSleep();
        /// <summary>
        /// The Async form can be awaited for a bool result. GetCrewNetUpdatesNoWait returns void,
        /// so its caller cannot wait on it or see its outcome.
        /// </summary>
        Task<bool> GetCrewnetUpdatesAsync(bool notifyFailure = false);
        void GetCrewNetUpdatesNoWait(bool notifyFailure = false);
        bool IsInstalled(IDocumentResponse response);
        string InstallLabel(IDocumentResponse response);
        Task UpdateBranding();
        Task<bool> GetAllUpdates(bool documentReset = false);
        Task SubmitPendingCrewNetDocuments(bool notifyFailure = false);
        void SetUnreadCountNotifications();
        /// <summary>
        /// includeUsage decides whether usage messages are counted along with the others.
        /// </summary>
        Task<int> GetGenericMessagesInQueueCount(bool includeUsage);
        /// <summary>
        /// The generic API flow: PostGenericApiAsync sends a CallAPI request, then
        /// HandleGenericResponse or HandleGenericResponseFailed deals with the reply for that
        /// GenericApiCall.
        /// </summary>
        Task<GenericApiResponse> PostGenericApiAsync(CallAPI requestObj);
        void HandleGenericResponse(GenericApiCall apiCall, GenericApiResponse genericResponse, string identifier = null);
        void HandleGenericResponseFailed(GenericApiCall apiCall, CallAPI request);
        void TriggerAllDownloads();
        Task<bool> RemoveProfileAsync(UserProfile profile);
        void TriggerUpdateAllMandatoryDownloads();
        void TriggerMandatoryReadAndSignDownloads();
        
        void ProcessGenericApiResponse(GenericApiCall apiCall, CallAPI request, GenericApiResponse genericResponse);
        Task ProcessGenericApiQueue(bool sendUsage);
        /// <summary>
        /// Requests can be queued as one whole JObject or as an identifier plus a content JObject.
        /// </summary>
        Task AddGenericApiRequest(JObject handlerJson);
        Task AddGenericApiRequest(string identifier, JObject content);
        void DeleteMissingDocument(HDocument document);
        void DeleteMissingCrewNetDocument(CrewNetDocument document);
        Task ReportOnWhatIsLeftInMessageQueue();
        void DoFirstUpdateCheck(DocunetConfiguration docunetConfiguration);
        Task DeleteCrewNetDocument(CrewNetDocument crewNetDocument);
        Task<int> ResetCrewNetDocuments();
    }
}
