/*
 * Checks for, groups, downloads and installs documents for the current user, and sends read
 * receipts for notices. A check for updates first flushes the queued API messages, then fetches
 * updates, syncs annotations and raises the started, completed or errored events. Install requests
 * mark document responses as started or cancel them, then PerformDownloads gives each started item
 * to BuildUpdateData and runs InstallUpdates on one task per DownloadDistribution entry. The
 * grouping methods rebuild a parent-group tree from hierarchical documents. Shared state includes
 * the Updates and HUpdates collections, the DownloadingUpdates and InstallingUpdates flags and the
 * token service's per-document cancellation sources.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Docunet.Events.Layout;
using Docunet.Events.Table;
using Docunet.Extensions;
using Docunet.Events;
using Docunet.Model;
using Docunet.Model.AppData.Documents;
using Docunet.Model.Documents;
using Flex.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PCLStorage;
using Prism.Events;
using Prism.Logging;
using Prism.Mvvm;
using Prism.Services;
using Syncfusion.DataSource;
using Syncfusion.DataSource.Extensions;
using Dordetro.Core;
using Dordetro.Core.Events;
using Dordetro.Core.Model.Downloader;
using Dordetro.Core.Model.Info;
using Dordetro.Core.Services.Interfaces;
using Xamarin.Essentials;
using Document = Docunet.Model.AppData.Documents.Document;
using DocumentResponse = Docunet.Model.AppData.Documents.DocumentResponse;
using HDocument = Docunet.Model.AppData.Documents.HDocument;
using HDocumentResponse = Docunet.Model.AppData.Documents.HDocumentResponse;
using HGroupDocumentResponse = Docunet.Model.AppData.Documents.HGroupDocumentResponse;

namespace Docunet.Services
{
    public partial class DocunetUpdateService : BindableBase, IDocunetUpdateService, IDisposable
    {
        #region Subscribtions
        /// <summary>
        /// Removes the filter and resume handlers from the event aggregator so that those events no
        /// longer reach this instance once it is discarded.
        /// </summary>
        public void Dispose()
        {
	        eventAggregator.GetEvent<UpdateFilterEvent>().Unsubscribe(HandleUpdateFilterCommand);
	        eventAggregator.GetEvent<OnResumeEvent>().Unsubscribe(HandleOnResume);
        }
        #endregion

        /// <summary>
        /// Collects the current user's notices that have been read but not synced, PUTs them as one
        /// JSON list and marks each one the server accepts as synced. Any exception is logged and
        /// not rethrown, so records that are not marked stay pending and are picked up on a later
        /// call.
        /// </summary>
        public async Task SubmitPendingCrewNetDocuments(bool notifyFailure = false)
        {
	        try
	        {
		        // A notice qualifies only if it has a read date, is not yet synced and belongs to
		        // the current user.
		        IList<CrewNetDocument> notices = persistenceService.GetRecords<CrewNetDocument>(d => d.dateRead != null && !d.noticeSynced && d.Owner == userService.CurrentUserId);

		        // Connectivity is checked before the empty check, so the offline alert is shown
		        // only when something is pending and the caller asked to be told.
		        if (!networkService.CheckConnectivity())
		        {
			        if (notices.Count > 0 && notifyFailure)
			        {
				        loggerFacade.Log($@"No Connection, The document will be submitted when online", Category.Info, Priority.Medium);
						    await pageDialogService.DisplayAlertAsync($@"No Connection",$@"The document will be submitted when Online", $@"OK");
			        }
			        return;
		        }

		        if (notices.Count == 0)
		        {
		        	return;
		        }

		        IList<NoticeUpdateParameters> noticesList = new List<NoticeUpdateParameters>();

		        foreach (CrewNetDocument doc in notices)
		        {
			        // The server payload takes the id as a string and the read date as a double.
			        NoticeUpdateParameters item = new NoticeUpdateParameters { id = doc.id.ToString(), dateRead = Convert.ToDouble(doc.dateRead) };
			        noticesList.Add(item);
		        }

		        NoticeUpdateList noticeUpdateList = new NoticeUpdateList { notices = noticesList };

		        var noticesListJson = JsonConvert.SerializeObject(noticeUpdateList);
		        var content = new StringContent(noticesListJson, System.Text.Encoding.UTF8, "application/json");

		        var url = $@"{userService.CurrentUser.CrewNetMobileEndPoint}{@"/rest/1/customers/notices"}";

		        string noticeResponse = await networkService.PutAsyncContent(url, content);

		        NoticeStatusList noticeStatuses = JsonConvert.DeserializeObject<NoticeStatusList>(noticeResponse);

		        IList<NoticeStatus> statuses = noticeStatuses.status;

		        // Only a status of 200 with a message equal to string.Empty counts as success. A
		        // null message does not match string.Empty, so such an entry stays unsynced.
		        foreach (NoticeStatus noticeStatus in statuses)
		        {
			        if (noticeStatus.message == string.Empty && noticeStatus.status == 200)
			        {
				        var foundItem = persistenceService.GetRecords<CrewNetDocument>(d => d.id == noticeStatus.id).FirstOrDefault();
				        foundItem.noticeSynced = true;
				        persistenceService.UpdateRecord(foundItem);
			        }
		        }

		        noticesList.Clear();
	        }
	        catch (Exception e)
	        {
		        loggerFacade.LogException(e, "Failed to submit crewnet document");
	        }
	        
        }

        #region Update processors
        /// <summary>
        /// Raising these notifications makes bindings re-read both properties after the network
        /// state changes.
        /// </summary>
        private void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
		{
			RaisePropertyChanged(nameof(LiveConnection));
			RaisePropertyChanged(nameof(AvailableUpdatesCount));
		}
		
		private void ReloadReadDocuments()
		{
			// The table is reloaded first, then the unread counts are recomputed.
			eventAggregator.GetEvent<ReloadTableContentsEvent>().Publish(new ReloadTableContentsData(false, "", "", false));
			SetUnreadCountNotifications();
		}

		/// <summary>
		/// Logs, without sending anything, what is waiting in the generic API queue and its usage
		/// subqueue: one entry per file, then one count per handler identifier. Both folders are
		/// created if missing because of OpenIfExists.
		/// </summary>
		public async Task ReportOnWhatIsLeftInMessageQueue()
		{
			loggerFacade.Log("Build message summary", Category.Info, Priority.Medium);
			
			IFolder commonStorageFolder = await storageService.GetContextualFolderAsync(storageService.CommonStorageDirectory);
			IFolder queueFolder = await commonStorageFolder.CreateFolderAsync(@"GenericApiQueue", CreationCollisionOption.OpenIfExists);
			IFolder usageQueueFolder = await queueFolder.CreateFolderAsync("UsageQueue", CreationCollisionOption.OpenIfExists);

			IList<IFile> queuedFiles = await queueFolder.GetFilesAsync();
			Dictionary<string, int> toSend = new Dictionary<string, int>();

			IList<IFile> usageItems = await usageQueueFolder.GetFilesAsync();

			// GetFilesAsync lists only the files directly in a folder, so the usage subfolder is
			// read separately and joined here.
			var allItems = queuedFiles.Concat(usageItems);

			if (allItems.Count() == 0)
			{
				loggerFacade.Log("No message to summarise", Category.Info, Priority.Medium);
				return;
			}

			foreach (IFile file in allItems)
			{
				loggerFacade.LogWithExtra("Sending Queued api message", new Dictionary<string, string> {{"file", file.Name}}, Category.Debug, Priority.High);

				try
				{
					var queueItemString = await file.ReadAllTextAsync();

					GenericApiCall queueItem = JsonConvert.DeserializeObject<GenericApiCall>(queueItemString);

					CallAPI callApi = ((JToken) queueItem.HandlerJson).ToObject<CallAPI>();

					// Tally per identifier: three queued files whose CallAPI identifier is "X"
					// leave toSend["X"] at 3. A file that fails to read or deserialize is logged
					// and left out of the tally.
					if (toSend.ContainsKey(callApi.Identifier))
					{
						toSend[callApi.Identifier]++;
					}
					else
					{
						toSend.Add(callApi.Identifier, 1);
					}
					loggerFacade.LogWithExtra("Message Summary", new Dictionary<string, string>
					{
						{"identifier", callApi.Identifier},
						{"creationDate", queueItem.CreationDate.ToString()},
						{"attempts", queueItem.Attempts.ToString()},
						{"message", queueItem.Message},
						{"size", callApi.Data.Length.ToString()}
					}, Category.Info, Priority.Medium);

				}
				catch (Exception e)
				{
					loggerFacade.LogException(e, "Failed to send Generic Api request. " + file.Name);
				}
			}

			foreach (KeyValuePair<string, int> keyValuePair in toSend)
			{
				loggerFacade.LogWithExtra("Message Identifier Summary", new Dictionary<string, string>
				{
					{"identifier", keyValuePair.Key},
					{"count", keyValuePair.Value.ToString()}
				}, Category.Info, Priority.Medium);
			}
		}

		/// <summary>
		/// This is async void, so the caller cannot await the check or observe its exceptions.
		/// firstPass lets the check run even while downloads or installs are flagged.
		/// </summary>
		public async void DoFirstUpdateCheck(DocunetConfiguration docunetConfiguration)
		{
			await HandleCheckForUpdates(docunetConfiguration, true);
		}
        
        /// <summary>
        /// Blocks a thread-pool thread until the condition holds or the timeout passes, then
        /// evaluates the condition again so the result reflects its state at return.
        /// </summary>
        private async Task<bool> SpinAndWait(Func<bool> condition, int timeoutMs)
        {
	        await Task.Run(() => SpinWait.SpinUntil(condition, timeoutMs));
	        return condition();
        }

        private async Task HandleCheckForUpdates(DocunetConfiguration configuration, bool firstPass = false)
		{
			// Updates are checked only with full or constrained internet access; otherwise the
			// method does nothing and raises no event.
			if (Connectivity.NetworkAccess == NetworkAccess.ConstrainedInternet || Connectivity.NetworkAccess == NetworkAccess.Internet)
			{
				// By precedence this reads (!DownloadingUpdates && !InstallingUpdates) ||
				// firstPass.
				if (!DownloadingUpdates && !InstallingUpdates || firstPass)
				{
					UpdateCheckStarted?.Invoke(this, new EventArgs());

					var time = DateTime.Now;

					// The flag is true only while the queue is flushed.
					SendingMessagesPreUpdate = true;
					await ProcessGenericApiQueue(true);
					SendingMessagesPreUpdate = false;

					UpdateCheckStarted?.Invoke(this, new EventArgs());

					// A download or install can start during the awaited flush, so the busy flags
					// are read again before fetching.
					if (DownloadingUpdates || InstallingUpdates)
					{
						return;
					}

					HasErrored = false;

					// On success, annotations are synced with the configuration's disable and
					// delete flags, their results event is published, CrewNet updates start
					// without being awaited and the completed event fires. On failure only the
					// errored event fires.
					bool hasRetrievedUpdates = await GetAllUpdates(false);

					if (hasRetrievedUpdates)
					{
						await annotateService.SyncAnnotations(false, configuration.DisableAnnotations, configuration.DeleteAnnotations);

						eventAggregator.GetEvent<SetAnnotationResultsEvent>().Publish();

						GetCrewNetUpdatesNoWait(true);

						UpdateCheckCompleted?.Invoke(this, new EventArgs());
					}
					else
					{
						UpdateCheckErrored?.Invoke(this, new EventArgs());
					}
					
					// The elapsed time is logged in seconds, rounded to one decimal: 12.34 seconds
					// logs as "12.3".
					loggerFacade.LogWithExtra("Check for updates", new Dictionary<string, string> {{"time", Math.Round(DateTime.Now.Subtract(time).TotalSeconds, 1).ToString()}}, Category.Info, Priority.Medium);
				}
			}
		}
		
		/// <summary>
		/// Acts as a toggle. While installing, it cancels all downloads. With a filter set and
		/// hierarchical updates present, it installs each top-level entry. Otherwise it marks
		/// everything for download and starts the downloads.
		/// </summary>
		private async void HandleRequestAllUpdates()
		{
			if (InstallingUpdates)
			{
				loggerFacade.Log("HandleRequestAllUpdates Cancelling all downloads.", Category.Info, Priority.Medium);
				CancelAllDownloads(false);
				InstallingUpdates = false;

				eventAggregator.GetEvent<RefreshGroupHeadersEvent>().Publish();
			}
			else if (!string.IsNullOrEmpty(UpdateFilter) && HUpdates.Count > 0)
			{
				foreach (IHGroupResponse hGroupResponse in HUpdates)
				{
					HandleInstall(hGroupResponse);
				}
			}
			else
			{
				SetDownloadAll();
				eventAggregator.GetEvent<RefreshGroupHeadersEvent>().Publish();
				await PerformDownloads();
			}
		}

		/// <summary>
		/// Does nothing while installing. Otherwise it marks each mandatory entry that has
		/// documents as started and notifies every entry, started or not.
		/// </summary>
		private async void HandleRequestAllMandatoryUpdates()
		{
			if (!InstallingUpdates)
			{
				foreach (IDocumentResponse documentResponse in Updates)
				{
					if (documentResponse.NoDocumentsPresent == false && documentResponse.Mandatory)
					{
						// An entry counts as a delete when its install label begins with "Delete".
						documentResponse.IsDelete = InstallLabel(documentResponse).StartsWith("Delete");
						
						documentResponse.DownloadStarted = true;
					}

					documentResponse.NotifyInstall();
				}

				eventAggregator.GetEvent<RefreshGroupHeadersEvent>().Publish();
				await PerformDownloads();
			}
		}
		
		/// <summary>
		/// Keeps only the root groups, those with no parent, ordered by SortKeyLong. Subgroups stay
		/// reachable through their parents.
		/// </summary>
		private List<HGroupDocumentResponse> FlattenAndSortHGroups(Dictionary<long, HGroupDocumentResponse> groupMap)
		{
			List<HGroupDocumentResponse> val = groupMap.Values.Where(v => v.Parent == null).ToList();

			List<HGroupDocumentResponse> sortAndFlattenGroups = val.OrderBy(i => i.SortKeyLong).ToList();
			return sortAndFlattenGroups;
		}

		/// <summary>
		/// Builds a map from group id to a single group instance, attaching every non-null document
		/// under its parent chain.
		/// </summary>
		private Dictionary<long, HGroupDocumentResponse> GroupHDocuments(IEnumerable<HDocumentResponse> documents)
		{
			Dictionary<long, HGroupDocumentResponse> groupMap = new Dictionary<long, HGroupDocumentResponse>();

			foreach (HDocumentResponse hDocumentResponse in documents)
			{
				if (hDocumentResponse != null)
				{
					HDocumentResponse hDoc = hDocumentResponse;
					GetGroupHierarchy(hDoc, groupMap);
				}
			}

			return groupMap;
		}

		/// <summary>
		/// Returns the chain of ancestor groups, from root to direct parent. For an item without a
		/// parent group the list is empty.
		/// </summary>
		private List<HGroupDocumentResponse> GetGroupHierarchy(IHGroupResponse groupItem, Dictionary<long, HGroupDocumentResponse> groupMap)
		{
			if (groupItem is HDocumentResponse hDoc)
			{
				HDocumentResponse childDoc = hDoc;
				HGroupDocumentResponse parent = childDoc.Parent as HGroupDocumentResponse;

				return ProcessParent(parent, hDoc, groupMap);
			}
			else
			{
				HGroupDocumentResponse childGroup = groupItem as HGroupDocumentResponse;
				HGroupDocumentResponse parent = childGroup.Parent as HGroupDocumentResponse;
				List<HGroupDocumentResponse> content = ProcessParent(parent, childGroup, groupMap);

				return content;
			}
		}

		/// <summary>
		/// The first time a group id is seen, that group's documents are cleared and the group is
		/// registered. Later children attach to the registered instance, so each id keeps one group
		/// holding all its children.
		/// </summary>
		private List<HGroupDocumentResponse> ProcessParent(HGroupDocumentResponse content, IHGroupResponse child, Dictionary<long, HGroupDocumentResponse> groupMap)
		{
			if (content != null)
			{
				long id = content.id;

				if (!groupMap.ContainsKey(id))
				{
					content.ClearDocuments();
					groupMap.Add(id, content);
				}
				else
				{
					HGroupDocumentResponse group = groupMap[id];
					group = content;
				}

				// Children are attached to the instance held in the map, not to the object passed
				// in.
				HGroupDocumentResponse parentGroup = groupMap[id];

				if (child is HDocumentResponse childDoc)
				{
					childDoc.Parent = parentGroup;
					parentGroup.AddDocument(childDoc);
				}
				else
				{
					HGroupDocumentResponse childGroup = child as HGroupDocumentResponse;
					// Any child group with the same id is removed before the new one is added, so
					// a group is never listed twice under one parent.
					HGroupDocumentResponse foundGroup = parentGroup.Groups.Where(g => g.id == childGroup.id).FirstOrDefault();

					if (foundGroup != null)
					{
						parentGroup.RemoveGroup(foundGroup);
					}

					parentGroup.AddGroup(childGroup);
				}

				// Recursion climbs until a group has no parent. For document D in group B under
				// root A, it attaches D to B, then B to A, then returns [A, B].
				List<HGroupDocumentResponse> content1 = GetGroupHierarchy(parentGroup, groupMap);
				content1.Add(parentGroup);
				return content1;
			}

			return new List<HGroupDocumentResponse>();
		}
		
        /// <summary>
        /// Reloads the installed documents, builds the hierarchical install view, and replaces
        /// Updates with the flattened and sorted installed documents before filters are applied
        /// again.
        /// </summary>
        private void DisplayInstalls()
		{
			InstalledUpdates.ReplaceAll(GetInstalledDocuments());

			var (hGroupDocumentResponses, hDocumentResponses) = GetRootGroupsAndDocuments(InstalledUpdates);
			HInstalls = CreateHInstallData(hGroupDocumentResponses, hDocumentResponses, null);

			HDocumentResponseContainer container = new HDocumentResponseContainer();
			container.AddDocumentRange(hDocumentResponses);
			container.AddGroupRange(hGroupDocumentResponses);

			// Ordering by !Mandatory puts mandatory entries first, because false sorts before
			// true, and keeps the container's order within each part.
			Updates = new ObservableCollection<IDocumentResponse>(container.FlattenedAndSortedDocuments.OrderBy(au => !au.Mandatory));

			// This snapshot of installed documents is read by the filter handler called next.
			currentInstallFiltered = new List<HDocumentResponse>(InstalledUpdates.ToList<HDocumentResponse>());
			HandleUpdateFilterCommand();
		}

		/// <summary>
		/// Fills the in-place Updates collection and a new HUpdates collection from the available
		/// updates, takes a filter snapshot, then applies the filter.
		/// </summary>
		private void DisplayUpdates()
		{
			Updates.ReplaceAll(AvailableUpdates);
			
			HUpdates = new ObservableCollection<IHGroupResponse>(HAvailableUpdates);

			currentFiltered = new List<HDocumentResponse>(AvailableUpdates.ToList<HDocumentResponse>());
			HandleUpdateFilterCommand();
		}

		/// <summary>
		/// Joins the keys with a leading dash each time: [3, 10] gives "-3-10", and an empty list
		/// gives an empty string.
		/// </summary>
		private string PrintSortKeyList(List<long> sortKeyList)
		{
			var stringBuilder = string.Empty;
			foreach (long sortKey in sortKeyList)
			{
				stringBuilder = stringBuilder + "-" + sortKey;
			}
			return stringBuilder;
		}

		/// <summary>
		/// Adds one placeholder entry to the group of each GroupId. If the first item of a group is
		/// DocumentUnavailable, the return ends processing of all remaining groups.
		/// </summary>
		private void AddDummyItemToGroup(ObservableCollection<IDocumentResponse> tmpAvailableUpdates)
		{
			var documentGroups = tmpAvailableUpdates.GroupBy(item => item.GroupId);

			foreach (var documentType in documentGroups)
			{
				var item = documentType.First();

				if (item is DocumentUnavailable)
				{
					return;
				}

				IDocumentResponse newItem = null;
				if (item is DocumentResponse documentResponse)
				{
					newItem = new DocumentResponse { Group = documentResponse.Group };
				}
				else if (item is HDocumentResponse documentH)
				{
					newItem = new HDocumentResponse { Parent = documentH.Parent };
				}

				// A new item in the group of the first one is added with NoDocumentsPresent set;
				// PerformDownloads skips entries with this flag.
				if (newItem != null)
				{
					newItem.NoDocumentsPresent = true;
					tmpAvailableUpdates.Add(newItem);
				}
			}
		}

		/// <summary>
		/// Objects that are not document responses always pass, and a null filter is treated as an
		/// empty one.
		/// </summary>
		private bool FilterUpdates(object obj)
		{
			if (obj is IDocumentResponse item)
			{
				var filter = UpdateFilter ?? string.Empty;

				return !item.ViolatesFilter(filter);
			}

			return true;
		}
		
		private bool FilterInstalls(object obj)
		{
			if (obj is IDocumentResponse item)
			{
				var filter = InstallFilter ?? string.Empty;

				return !item.ViolatesFilter(filter);
			}

			return true;
		}
		
		/// <summary>
		/// Top-level groups add their own flattened list. Other groups add their direct documents,
		/// then recurse into each subgroup depth-first.
		/// </summary>
		private void ProcessHGroups(IHGroupResponse group, List<IDocumentResponse> items)
		{
			if (group is HTopLevelGroupResponse topLevelGroup)
			{
				items.AddRange(topLevelGroup.FlattenedDocuments);
			}
			else
			{
				HGroupDocumentResponse groupDoc = group as HGroupDocumentResponse;

				items.AddRange(groupDoc.Documents);

				foreach (HGroupDocumentResponse group1 in group.Groups)
				{
					ProcessHGroups(group1, items);
				}
			}
		}
		#endregion

		#region Downloads

		/// <summary>
		/// Toggles the install state for a group or a single document, then refreshes group headers
		/// and runs PerformDownloads. The refresh and download also run when the object matches
		/// neither case.
		/// </summary>
		public async void HandleInstall(object obj)
		{
			if (obj is GroupResult || obj is HGroupDocumentResponse || obj is HTopLevelGroupResponse)
			{
				List<IDocumentResponse> items = new List<IDocumentResponse>();
			
				if (obj is GroupResult groupResult)
				{
					items.AddRange(groupResult.Items.ToList<IDocumentResponse>());
				}
				else if(obj is IHGroupResponse hGroupResponse)
				{
					ProcessHGroups(hGroupResponse, items);
				}

				// The loop stops at the first item not labelled as a delete, so IsDelete is set
				// here only on the items up to that one.
				bool allDeletes = items.Count > 0;

				foreach (var item in items)
				{
					item.IsDelete = InstallLabel(item).StartsWith("Delete");

					if (!item.IsDelete)
					{
						allDeletes = false;
						break;
					}
				}

				// If any item in the group has already started, the whole group action cancels.
				// Otherwise it starts: a group with one started item of three cancels that item
				// and leaves the other two unstarted.
				var cancelToken = items.ToList().FirstOrDefault(cd => cd.DownloadStarted);

				foreach (var document in items)
				{
					// Items hidden by the active filter, the install filter when installs are
					// shown and the update filter otherwise, are left unchanged, as are null
					// entries.
					if (!IsInstallsActive && (document == null || !FilterUpdates(document)))
					{
						continue;
					}
					
					if (IsInstallsActive && (document == null || !FilterInstalls(document)))
					{
						continue;
					}

					document.IsDelete = InstallLabel(document).StartsWith("Delete");

					if (cancelToken == null)
					{
						if (!document.DownloadStarted)
						{
							document.DownloadStarted = true;
						}
					}
					else
					{
						// The source is cancelled before it is destroyed, so a running download
						// sees the cancellation before the item is marked not started.
						tokenService.GetTokenSource(document).Cancel();
						tokenService.DestroyTokenSource(document);
						document.DownloadStarted = false;
					}

					document.NotifyInstall();
				}
			}
			else if (obj is IDocumentResponse document)
			{
				document.IsDelete = InstallLabel(document).StartsWith("Delete");

				if (!document.DownloadStarted)
				{
					document.DownloadStarted = true;
				}
				else
				{
					tokenService.GetTokenSource(document).Cancel();
					tokenService.DestroyTokenSource(document);
					document.DownloadStarted = false;
				}

				document.NotifyInstall();
			}

			// Headers are refreshed before downloads begin so their state reflects the new flags.
			eventAggregator.GetEvent<RefreshGroupHeadersEvent>().Publish();
			await PerformDownloads();
		}

		/// <summary>
		/// While not installing, each started entry that has documents goes to BuildUpdateData,
		/// mandatory entries first. Then one InstallUpdates task runs per DownloadDistribution
		/// entry. The finally block always refreshes unread counts, destroys all tokens and
		/// publishes the metrics event.
		/// </summary>
		private async Task PerformDownloads(bool fromCheckForUpdates = false)
		{
			if (!InstallingUpdates)
			{
				var itemsForDownload = Updates.OrderBy(ud => !ud.Mandatory);

				foreach (IDocumentResponse documentResponse in itemsForDownload)
				{
					if (documentResponse.NoDocumentsPresent == false && documentResponse.DownloadStarted)
					{
						BuildUpdateData(documentResponse);
					}
				}
			}

			// Each task gets its own HttpClient. The entry is copied into a local because the loop
			// variable i is shared by all iterations, and a lambda that read it later would see
			// its final value.
			var downloadTasks = new Task[DownloadDistribution.Count];

			for (var i = 0; i < DownloadDistribution.Count; i++)
			{
				HttpClient httpClient = networkService.GetHttpClient(userService.CurrentUser);
				var distribution = DownloadDistribution[i];
				downloadTasks[i] = Task.Run(() => InstallUpdates(userService.CurrentUser, distribution, httpClient, tokenService));
			}

			try
			{
				await Task.WhenAll(downloadTasks);

				// After all tasks finish, this polls every 100 ms for as long as InstallingUpdates
				// stays true, logging the exception of each faulted task on every round.
				while (InstallingUpdates)
				{
					foreach (Task task in downloadTasks)
					{
						if (task is {IsCompleted: true, Exception: { }})
						{
							loggerFacade.LogException(task.Exception, "Install update caused error");
						}
					}

					await Task.Delay(100);
				}
			}
			catch (Exception ex)
			{
				loggerFacade.LogException(ex, "Install install download updates errored");
			}
			finally
			{
				SetUnreadCountNotifications();
				tokenService.DestroyAllTokens();

				eventAggregator.GetEvent<MetricsUploadEvent>().Publish();

				// The failure alert is shown only for runs started from an update check that set
				// HasErrored.
				if (HasErrored && fromCheckForUpdates)
				{
					await pageDialogService.DisplayAlertAsync("Updates Failed", "An error occurred whilst installing updates. See logs for further detail", "Ok");
				}
			}
		}

		/// <summary>
		/// Picks the persistence update for the runtime type: Document, then HDocument, and
		/// otherwise the object cast to CrewNetDocument.
		/// </summary>
		private void UpdateDocument(IDocument doc)
		{
			if (doc is Document document)
			{
				persistenceService.UpdateRecord(document);
			}
			else if (doc is HDocument hDocument)
			{
				persistenceService.UpdateRecord(hDocument);
			}
			else
			{
				persistenceService.UpdateRecord(doc as CrewNetDocument);
			}
		}
        #endregion
    }
}
