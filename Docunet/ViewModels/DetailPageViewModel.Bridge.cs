/*
 * Receives messages from the embedded document viewer and acts on them in the app. Handler_Bridge
 * deserializes a JSON DordetroActionHandler and switches on its Event to change panel state, turn
 * pages, sync annotations, show dialogs, open links, files and images, and send page HTML back to
 * the viewer. HandleInteropHandlerInstruction turns plain-text "Event {json}" instructions into
 * that same JSON, so both kinds of message share one dispatcher. CombineWithinStorage is used by
 * the openWith and showImage branches to reject linked files that resolve outside the storage
 * directory. Some cases start work that is not awaited (Task.Run, BeginInvokeOnMainThread), so the
 * returned task can complete before that work does.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Docunet.Model;
using Docunet.Model.Webview;
using Docunet.Services.Extras;
using Newtonsoft.Json.Linq;
using Prism.Navigation;
using System.Linq;
using Prism.Logging;
using System.Runtime.CompilerServices;
using Docunet.ViewModels;
using Docunet.Services;
using Docunet.Events;
using Docunet.Events.Layout;
using Docunet.Events.Table;
using Docunet.Model.AppData;
using Docunet.Model.AppData.Documents;
using Docunet.Model.AppData.Layout;
using Docunet.Constants;
using Dordetro.Core.Utilities.General;
using Docunet.Model.Documents;
using System.IO;
using static Docunet.Services.DocunetWebViewService;

namespace Docunet.ViewModels
{
	public partial class DetailPageViewModel
	{
		/// <summary>
		/// Returns baseDirectory combined with relativePath only when the fully resolved result
		/// lies below the resolved base, otherwise null. Example: base "/data/docs" with
		/// "a/../b.pdf" resolves to "/data/docs/b.pdf" and is accepted, while "../x" resolves to
		/// "/data/x" and gives null.
		/// </summary>
		private static string CombineWithinStorage(string baseDirectory, string relativePath)
		{
			// Empty input gives null, so callers treat it the same as a path outside storage.
			if (string.IsNullOrEmpty(relativePath))
				return null;

			// An empty base resolves against the current working directory.
			var root = Path.GetFullPath(string.IsNullOrEmpty(baseDirectory) ? "." : baseDirectory);
			var full = Path.GetFullPath(Path.Combine(root, relativePath));
			// The trailing separator keeps a sibling such as "/data/docs2/f" from passing as
			// inside "/data/docs". A path that resolves to the root itself (".") therefore fails
			// the check.
			var rootWithSeparator = root.EndsWith(Path.DirectorySeparatorChar.ToString()) ? root : root + Path.DirectorySeparatorChar;

			// Ordinal comparison, so the match is case-sensitive.
			if (!full.StartsWith(rootWithSeparator, StringComparison.Ordinal))
				return null;

			// The returned path is the plain combination, not the normalized one that was checked.
			return Path.Combine(baseDirectory ?? string.Empty, relativePath);
		}

		/// <summary>
		/// A plain message from the viewer names a bridge event, optionally followed by its data as a
		/// JSON object ("AnnotationCreated {\"annotation\":...}"); it is handled as that event.
		/// </summary>
		private Task HandleInteropHandlerInstruction(InteropHandlerInstruction instruction)
		{
			// Trimmed, then split on the first space only, so the JSON data keeps its own spaces.
			// Example: "AnnotationCreated {\"annotation\":...}" gives the event
			// "AnnotationCreated" and the JSON as parts[1].
			var parts = instruction.Instruction.Trim().Split(new[] { ' ' }, 2);
			var handler = parts.Length > 1 ? JsonConvert.DeserializeObject<DordetroActionHandler>(parts[1]) : new DordetroActionHandler();
			// Set after deserializing, so the leading word replaces any event value in the data.
			handler.Event = parts[0];
			// Re-serialized so it goes through the same parsing and dispatch as a JSON bridge
			// message.
			return Handler_Bridge(JsonConvert.SerializeObject(handler));
		}

		/// <summary>
		/// Once the viewer is ready, the layers, breadcrumbs and the position it reports are taken
		/// from it (OnBeforeDOMInitializedAsync).
		/// </summary>
		private Task LoadPDFViewerPositionResults(DordetroActionHandler handler)
		{
			return OnBeforeDOMInitializedAsync(handler);
		}

		/// <summary>
		/// Dispatches one viewer message by its Event. Unknown events do nothing but are still
		/// logged as completed.
		/// </summary>
		public async Task Handler_Bridge(string obj)
		{
			// Start time for the duration in the "Bridge Event Completed" log.
			var start = System.DateTime.Now;

			// Outside the try block, so malformed JSON throws to the caller instead of being
			// logged here.
			var handler = JsonConvert.DeserializeObject<DordetroActionHandler>(obj);

			try
			{
				// Lets the caller resume before handling begins, so the viewer's callback is not
				// held up by the work below.
				await Task.Yield();

				LoggerFacade.LogWithExtra("Handling action", new Dictionary<string, string>(){
						{ "event", handler.Event },
					});

				switch (handler.Event)
				{
					// The loading indicator is hidden at once. Layers, breadcrumbs and position
					// load on a background task that is not awaited.
					case DordetroBridgeEvents.OnReady:
						{
							DisplayWebviewIndicator = false;

							Task.Run(async () => await LoadPDFViewerPositionResults(handler));
						}

						break;

					case DordetroBridgeEvents.HidePanels:
						{
							// A False value, set by SearchHighlight, skips this one toggle.
							// Resetting to Default limits that suppression to a single hide or
							// show event.
							if (ToggleMaximizeOnScroll == ToggleMax.True || ToggleMaximizeOnScroll == ToggleMax.Default)
								ToggleMaximise(DocunetConfiguration.Max, true, true);

							ToggleMaximizeOnScroll = ToggleMax.Default;
							// Page arrows are hidden while the panels are hidden, and ShowPanels
							// shows them again.
							ShowPDFPageArrows = false;
						}

						break;

					case DordetroBridgeEvents.ShowPanels:
						{
							if (ToggleMaximizeOnScroll == ToggleMax.True || ToggleMaximizeOnScroll == ToggleMax.Default)
								ToggleMaximise(DocunetConfiguration.Min, true, true);

							ToggleMaximizeOnScroll = ToggleMax.Default;
							ShowPDFPageArrows = true;
						}

						break;

					case DordetroBridgeEvents.OnScroll:
						{
							// Not awaited, so scroll handling never delays this dispatcher.
							Task.Run(async () =>
							{
								await OnScroll(handler);
							});
						}

						break;

					case DordetroBridgeEvents.LoadPage:
						// Parse errors are logged here and the switch still reaches the completion
						// log.
						try
						{
							LoggerFacade.Log("Load Page Called", Prism.Logging.Category.Info, Priority.High);

							WebViewSwipeDirection direction = handler.Json.ToObject<WebViewSwipeDirection>();

							// Only the exact strings "1" and "-1" move a page, and only when a
							// page exists that way. On the last page "1" is ignored.
							if ((HasNextPage && direction.PageDelta == "1") || (HasPreviousPage && direction.PageDelta == "-1"))
							{
								LoadRelativePage(direction.PageDelta);
							}
						}
						catch (Exception e)
						{
							LoggerFacade.LogException(e, "Swipe from Webview failed to process");
						}

						break;

					case DordetroBridgeEvents.CallApi:

						{
							LoggerFacade.Log("From Call API", Prism.Logging.Category.Warn, Priority.High);
							// The raw Json payload is handed on unchanged.
							docunetUpdateService.AddGenericApiRequest((handler.Json));

						}

						break;

					case DordetroBridgeEvents.TOCTitle:
						{
							// The viewer gives a table-of-contents id, and its title in the
							// current document is sent back under the same id.
							var Id = handler.Json.Value<string>("id");
							var title = await docunetManualService.LookUpTitle(positionService.CurrentDocument, Id);

							await javascriptControllerService.SendTOCTitle(Id, title);

						}

						break;

					case DordetroBridgeEvents.FilePermission:

						{
							List<bool> permissions = new List<bool>();

							permissions.Add(await storageService.GetMediaPermissions());

							// The answer from the permission check is sent back to the viewer.
							var requestMode = storageService.CheckIfAllPermissionRequested(permissions);

							await javascriptControllerService.MediaPermission(requestMode);
							permissions = null;
						}

						break;

					case DordetroBridgeEvents.ReadCrewNet:

						{
							// Only CrewNet documents react. The read date is set before pending
							// documents are submitted, and unread counts, colour and table
							// contents are refreshed afterwards.
							if (CurrentTab.CurrentPosition.GetDocument() is CrewNetDocument crew)
							{
								docunetManualService.UpdateCrewNetDocumentWithCurrentDate(crew);

								await docunetUpdateService.SubmitPendingCrewNetDocuments(true);

								docunetUpdateService.SetUnreadCountNotifications();
								crew.ReadAndSignColourChange();
								EventAggregator.GetEvent<ReloadTableContentsEvent>().Publish(new ReloadTableContentsData(true, "", "", false));
								crew = null;
							}
						}

						break;

					case DordetroBridgeEvents.SearchHighlight:
						{
							// Suppresses the next panel hide or show toggle.
							ToggleMaximizeOnScroll = ToggleMax.False;

							Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
							{
								// Navigation is not awaited; the jump event is published as soon
								// as it starts.
								NavigationService.GoBackAsync();
								EventAggregator.GetEvent<JumpToPreviousAnnotationEvent>().Publish();
							});
						}

						break;

					case DordetroBridgeEvents.OnBodyClick:
						{
							ToggleMaximise(null, true, true);
						}

						break;

					case DordetroBridgeEvents.ActionHandler:
						{
							// When external links are disabled, the return ends the method and so
							// skips the completion log.
							if ("openWith".Equals(handler.Type))
							{
								if (DocunetConfiguration.DisableExternalLinks)
								{
									await MainThread.InvokeOnMainThreadAsync(async () =>
									{
										await pageDialogService.DisplayAlertAsync("Error", "External links have been disabled.", "Ok");
									});

									return;
								}

								var openWith = handler.Json.ToObject<OpenWith>();

								var currentDoc = CurrentTab.CurrentPosition.GetDocument();

								// "../" segments are stripped and separators normalized before the
								// name is resolved against the current document. For example,
								// "../../img/a.png" becomes "img/a.png".
								var filename = StringUtils.CorrectSeperator(openWith.FileName.Replace("../", string.Empty));

								var newFilename = docunetManualService.ResolveFilename(currentDoc, filename, false);
								
								var path = CombineWithinStorage(storageService.CommonStorageDirectory.Path, newFilename);

								// break skips opening the file but still reaches the completion
								// log.
								if (path == null)
								{
									LoggerFacade.Log("Linked file is outside the storage directory", Category.Warn, Priority.High);
									break;
								}


								await MainThread.InvokeOnMainThreadAsync(async () =>
								{
									await Xamarin.Forms.Device.InvokeOnMainThreadAsync(async () =>
									{
										await Launcher.OpenAsync(new OpenFileRequest { File = new ReadOnlyFile(path) });
									});
								});
							}

							else if ("showImage".Equals(handler.Type))
							{
								// Guards against stacking a second image popup. In this method the
								// flag is cleared only when the path is rejected.
								if (imageViewerOpen)
									break;

								imageViewerOpen = true;

								var showImage = handler.Json.ToObject<ShowImage>();

								// The viewer is reset before the new image is navigated to.
								EventAggregator.GetEvent<ResetImageViewer>().Publish();

								var currentDoc = CurrentTab.CurrentPosition.GetDocument();

								var filename = StringUtils.CorrectSeperator(showImage.FileName.Replace("../", string.Empty));

								var newFilename = docunetManualService.ResolveFilename(currentDoc, filename, false);
								
								var path = CombineWithinStorage(storageService.CommonStorageDirectory.Path, newFilename);

								if (path == null)
								{
									LoggerFacade.Log("Image file is outside the storage directory", Category.Warn, Priority.High);
									imageViewerOpen = false;
									break;
								}

								ImageSource imgsrc = ImageSource.FromFile(path);

								var navParam = new NavigationParameters
								{
									{ "image", imgsrc }
								};

								await NavigationService.NavigateAsync("ImageViewerPopup", navParam);
							}
							else if (!DocunetConfiguration.DisableExternalLinks && ("hyperlink").Equals(handler.Type))
							{
								var hyperlink = handler.Json.ToObject<Hyperlink>();

								await MainThread.InvokeOnMainThreadAsync(async () =>
								{
									await Launcher.OpenAsync(new Uri(hyperlink.Href));
								});
							}
							else if (DocunetConfiguration.DisableExternalLinks && ("hyperlink").Equals(handler.Type))
							{
								await MainThread.InvokeOnMainThreadAsync(async () =>
								{
									// The alert is only shown when a dialog service exists.
									if (pageDialogService != null)
									{
										await pageDialogService.DisplayAlertAsync("Error", "External links have been disabled.", "Ok");
									}
								});
							}
							else
							{
								// Any other action type is treated as an internal or external
								// reference. It runs on the main thread and is not awaited.
								LoggerFacade.Log("Internal / External reference pressed.", Prism.Logging.Category.Debug, Priority.Low);

								Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
								{
                                    OnReferenceClick(handler);
								});
							}
						}

						break;

					case DordetroBridgeEvents.AnnotationCreated:
						{
							string annotationUpdate;

							var annotation = handler.Annotation;
							
							// A null result means the viewer gets no callback and the local
							// results stay unchanged.
							annotationUpdate = annotateService.JSCreateAnnotation(annotation);

							if (annotationUpdate != null)
							{
								await javascriptControllerService.AnnotationCreatedCallback(annotationUpdate);

								// The viewer is answered first. The local list is then updated in
								// place if the id exists, or added to, before syncing, refreshing
								// filters and marking the annotation active.
								var created = FindAnnotation(handler.Annotation);

								if (created != null)
								{
									if (AnnotationResults.HasAnnotation(created.Id))
									{
										AnnotationResults.Update(created.Id, created.Text, created.Category.Index, created.Quote, created.Status);
									}
									else
									{
										AnnotationResults.Add(created);
									}

									await annotateService.SyncAnnotations(false, DocunetConfiguration.DisableAnnotations, DocunetConfiguration.DeleteAnnotations);
									EventAggregator.GetEvent<RequestAnnotationFilterEvent>().Publish();
									AnnotationResults.SetActiveAnnotation(created.Id);
								}
							}
						}

						break;

					case DordetroBridgeEvents.ConfirmDialog:
						{
							await MainThread.InvokeOnMainThreadAsync(() => OnConfirmDialog(handler));
						}

						break;
					case DordetroBridgeEvents.AlertDialog:
						{
							await MainThread.InvokeOnMainThreadAsync(() => OnAlertDialog(handler));
						}

						break;

					case DordetroBridgeEvents.AnnotationDeleted:
						{
							// The id is read before deletion so the local entry can be removed
							// after it.
							var id = (string)JObject.Parse(handler.Annotation)["id"];

							var count = annotateService.JSDeleteAnnotation(handler.Annotation);

							await javascriptControllerService.AnnotationDeletedCallback(count);

							// A count of zero leaves the local list untouched and logs the raw
							// annotation.
							if (count > 0)
							{
								AnnotationResults.Remove(id);
								await annotateService.SyncAnnotations(false, DocunetConfiguration.DisableAnnotations, DocunetConfiguration.DeleteAnnotations);
								EventAggregator.GetEvent<RequestAnnotationFilterEvent>().Publish();
							}

							else
							{
								LoggerFacade.LogWithExtra("Failed to delete annotation",
								 new Dictionary<string, string>
								 {
									 { "annotation", handler.Annotation }
								 },
								 Category.Warn, Priority.High);
							}
						}

						break;

					case DordetroBridgeEvents.AnnotationUpdated:
						{
							// The update status goes back to the viewer whatever its value. The
							// local entry changes only when the status is positive, and only after
							// syncing.
							var updateStatus = annotateService.JSUpdateAnnotation(handler.Annotation);

							await javascriptControllerService.AnnotationUpdatedCallback(updateStatus);

							var id = (string)JObject.Parse(handler.Annotation)["id"];
							var text = (string)JObject.Parse(handler.Annotation)["text"];
							var categoryIndex = (int)JObject.Parse(handler.Annotation)["category"];
							var quote = (string)JObject.Parse(handler.Annotation)["quote"];
							var status = (int)JObject.Parse(handler.Annotation)["status"];

							if(updateStatus > 0)
							{
								await annotateService.SyncAnnotations(false, DocunetConfiguration.DisableAnnotations, DocunetConfiguration.DeleteAnnotations);
								EventAggregator.GetEvent<RequestAnnotationFilterEvent>().Publish();

                                AnnotationResults.Update(
                                    id, 
                                    text, 
                                    categoryIndex, 
                                    quote,
                                    AnnotationStatus.GetStatus(status)
                                );
								
							}
						}

						break;

					case DordetroBridgeEvents.AnnotationHighlightSelected:
						{
							LoggerFacade.LogWithExtra("annotationHighlightSelected", new Dictionary<string, string>
							{
								{ "ID", handler.Id }
							}, Category.Info, Priority.Medium);

							// Selection goes through the results list. A null read-back means the
							// id was not found, and nothing is navigated.
							AnnotationResults.SetActiveAnnotation(handler.Id);

							var currentActiveAnnotation = AnnotationResults.GetActiveAnnotation();

							if (currentActiveAnnotation == null)
								break;

							Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
							{
								// The category request is published only after the back-navigation
								// task has finished.
								NavigationService.GoBackAsync().ContinueWith(t =>
								{
									EventAggregator.GetEvent<AnnotationsCategoryRequestedEvent>().Publish(currentActiveAnnotation);
								});
							});
						}

						break;

					case DordetroBridgeEvents.LoadHTML:
						{
							// Without a current tab the method returns, which also skips the
							// completion log.
							if (CurrentTab == null)
								return;

							var doc = handler.Json.ToObject<LoadHTML>();

							var pageIndex = doc.Page;

							var tabHistory = CurrentTab.CurrentPosition as TabHistory;

							var pageCount = tabHistory.PageCount;

							// The file backing the requested page. A null name still shows the web
							// view but sends no HTML.
							var fileName = GetFileNameForPage(pageIndex, tabHistory);

							var viewerType = tabHistory.GetDocument().Code;

							var revisionId = tabHistory.GetDocument().RevisionId;

							await MainThread.InvokeOnMainThreadAsync(async () =>
							{
								await Device.InvokeOnMainThreadAsync(async() =>
								{
									// The web view is shown before its HTML is ready.
									EventAggregator.GetEvent<Docunet.Events.Webview.ShowWebView>().Publish();
								});
							});

							var document = tabHistory.GetDocument();

							if (document != null && fileName != null)
							{
								var html = await GetPageHtml(fileName, document);

								var selectedResult = SearchResults.SelectedTableItem;

								// With a search result selected, the page HTML is highlighted for
								// the current search string and page.
								if (selectedResult != null)
									html = searchService.HighlightSearchText(html, selectedResult, DocumentSearchString, ExactPhrase, pageIndex);

								// Annotation info is looked up by document code, revision and page
								// file, so the viewer can overlay existing annotations.
								var annotationInfo = annotateService.GetAnnotationInfo(viewerType, revisionId, fileName);

								var htmlObject = new LoadHTMLObject
								{
									HtmlString = html,
									Page = pageIndex,
									Filename = fileName,
									AnnotationInfo = annotationInfo
								};

								await MainThread.InvokeOnMainThreadAsync(async () =>
								{
									await javascriptControllerService.LoadHTML(htmlObject);
								});
							}
						}

						break;

					case DordetroBridgeEvents.DebugLog:
						{
							// Forwards viewer debug messages to the app log.
							LoggerFacade.LogWithExtra("WebView Debug", new Dictionary<string, string>{
						{ "message", handler.Message },
					});
						}
						break;
					default:
						break;
				}

				// Duration is rounded to two decimals; 1.23456 seconds is logged as "1.23".
				if (handler != null)
					LoggerFacade.LogWithExtra("Bridge Event Completed", new Dictionary<string, string>{
						{ "event", handler.Event },
						{ "time", $"{Math.Round(System.DateTime.Now.Subtract(start).TotalSeconds,2)}"}
					}, Category.Info, Priority.Low);

			}

			catch (OperationCanceledException)
			{
				// Cancellation is logged at debug level. Any other error is logged together with
				// the raw message.
				LoggerFacade.Log("Bridge operation cancelled", Category.Debug, Priority.Low);
			}
			catch (Exception e)
			{
				LoggerFacade.LogException(e, $"Error processing bridge event: {obj}");
			}
		}
	}
}
