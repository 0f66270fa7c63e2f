/*
 * Builds the breadcrumb trail for the current document and loads pages into the shared web view.
 * BuildBreadcrumbs puts a home item first and, for non-branding documents, a root item and the
 * chain of parent sections read from the manual's SQLite table. It rewrites the bound collection
 * only when HaveBreadCrumbsChanged reports a difference. PrepareDocumentForViewer checks what a
 * document needs before viewing and updates the tab's page index. DisplayDocumentInWebView allows
 * one page load at a time through a semaphore, hooks a WebViewTaskDelegate to the web view's
 * content-loaded event, sets or refreshes the source, and awaits the delegate's result before
 * unhooking it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Docunet.Events.Layout;
using Docunet.Events.Webview;
using Docunet.External;
using Docunet.Extensions;
using Docunet.Model.AppData.Documents;
using Docunet.Model.AppData.Layout;
using Docunet.Model.DataInterfaces;
using Docunet.Model.Documents;
using Docunet.Services;
using Docunet.Services.Extras;
using Docunet.Utilities;
using Docunet.Views;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using PCLStorage;
using Prism.Commands;
using Prism.Logging;
using Prism.Navigation;
using Prism.Services;
using Syncfusion.Data.Extensions;
using Dordetro.Core.Services.Interfaces;
using Xamarin.Essentials;
using Xamarin.Forms;
using Document = Docunet.Model.AppData.Documents.Document;

namespace Docunet.ViewModels
{
    public partial class DetailPageViewModel : ViewModelBase, IPageDisplayer, IDestructible
    {
		/// <summary>
		/// Image sources are static, so each is resolved once for the type and shared by every
		/// instance of the view model.
		/// </summary>
		private static readonly ImageSource CloseImageSource = Services.StaticMethods.GetImagePath("ic_close_tab_large.png");
		private static readonly ImageSource ReadUnderstoodImageSource = Services.StaticMethods.GetImagePath("read_understood.png");
		private static readonly ImageSource ZoomInImageSource = Services.StaticMethods.GetImagePath("ic_magnify_plus.png");
		private static readonly ImageSource ZoomOutImageSource = Services.StaticMethods.GetImagePath("ic_magnify_minus.png");
		private static readonly ImageSource ZoomResetImageSource = Services.StaticMethods.GetImagePath("ic_magnify_reset.png");
		private static readonly ImageSource OnlineViewerImageSource = Services.StaticMethods.GetImagePath("ic_external_link.png");
        private static readonly ImageSource NavigateBackImageSource = Services.StaticMethods.GetImagePath("ic_back_arrow.png");
        private static readonly ImageSource PdfScaleHeightImageSource = Services.StaticMethods.GetImagePath("ic_scale_pdf_height.png");
        private static readonly ImageSource PdfRotateImageSource = Services.StaticMethods.GetImagePath("ic_pdf_rotate.png");
        private static readonly ImageSource AddTabButtonImageDisabledSource = Services.StaticMethods.GetImagePath("ic_add_tab_disabled.png");
        private static readonly ImageSource AddTabButtonImageSource = Services.StaticMethods.GetImagePath("ic_add_tab.png");
        private static readonly ImageSource NavigateForwardImageSource = Services.StaticMethods.GetImagePath("ic_forward_arrow.png");
        private static readonly ImageSource PreviousPagePDFControlImageSource = Services.StaticMethods.GetImagePath("ic_button_prev_256.png");
        private static readonly ImageSource NavigatePreviousImageSource = Services.StaticMethods.GetImagePath("ic_button_prev_page.png");
        private static readonly ImageSource NavigateNextImageSource = Services.StaticMethods.GetImagePath("ic_button_next_page.png");
        private static readonly ImageSource NextPagePDFControlImageSource = Services.StaticMethods.GetImagePath("ic_button_next_256.png");
        private static readonly ImageSource PdfThumbnailEnableImageSource = Services.StaticMethods.GetImagePath("ic_thumbnails_button.png");
        private static readonly ImageSource PdfScaleFullImageSource = Services.StaticMethods.GetImagePath("ic_scale_pdf_full.png");
        private static readonly ImageSource PdfScaleWidthImageSource = Services.StaticMethods.GetImagePath("ic_scale_pdf_width.png");
        private static readonly ImageSource TopPinned = Services.StaticMethods.GetImagePath("ic_hide_top.png");
        private static readonly ImageSource TopUnPinned = Services.StaticMethods.GetImagePath("ic_pushpin.png");
        private static readonly ImageSource BottomPinned = Services.StaticMethods.GetImagePath("ic_hide_bottom.png");
        private static readonly ImageSource BottomUnPinned = Services.StaticMethods.GetImagePath("ic_pushpin.png");
        private static readonly ImageSource BreadcrumbImageSource = Services.StaticMethods.GetImagePath("ic_breadcrumb.png");

		/// <summary>
		/// Builds the breadcrumbs.
		/// </summary>
		private void BuildBreadcrumbs()
		{
			// The work is posted to the main thread and this method returns at once, so callers
			// never wait for the breadcrumbs to be built.
			MainThread.BeginInvokeOnMainThread(async () =>
			{
				// If another build holds the semaphore for more than 50 ms, this request is
				// dropped rather than queued.
				var acquired = await breadcrumbControl.WaitAsync(50);
				if (!acquired) return;
				// When no breadcrumbs are shown yet, the build waits two seconds while holding the
				// semaphore before it reads the current document.
				if (BreadcrumbItems.Count == 0) await Task.Delay(2000);
				try
				{
					var document = positionService.CurrentDocument;
					// Returning here still runs the finally block, so the semaphore is released.
					if (document == null) return;

					var breadcrumbs = new List<BreadcrumbItem>();
					// The home item always comes first; for a branding document it is the only
					// item.
					breadcrumbs.Add(new BreadcrumbItem { IsHome = true });

					if (!document.IsBranding())
					{
						breadcrumbs.Add(new BreadcrumbItem { IsRoot = true, Document = document });

						// The current section comes from the web view service's table state, not
						// from the document itself.
						var section = docunetWebViewService.CurrentTableState.CurrentSection;
						// Find all Parent sections
						if (section != null)
						{
							var parentAnchor = section.Parent;
							var parentItems = new List<BreadcrumbItem>();
							// The manual database is opened only when the section names a parent;
							// its path comes from the document's response code and revision id.
							if (!string.IsNullOrEmpty(parentAnchor))
							{
								using var connection = new SQLiteConnection(
									storageService.GetAbsolutePathOfManualSqLite(document.Response.Code, document.Response.RevisionId),
									"BuildBreadcrumbs");
								// Each query climbs one level, so parents are collected nearest
								// first until no row is found. For section C whose parent is B,
								// and B whose parent is A, the list is [B, A].
								var target = GetParentSection(connection, section);
								while (target != null)
								{
									parentItems.Add(new BreadcrumbItem { Title = target.Title, TableContentSection = target, Document = document });
									target = GetParentSection(connection, target);
								}
							}
	
							// Reversing puts the outermost parent first, so the example gives
							// Home, Root, A, B, C.
							parentItems.Reverse();
							foreach (var item in parentItems) breadcrumbs.Add(item);

							breadcrumbs.Add(new BreadcrumbItem { Title = section.Title, TableContentSection = section, Document = document });
						}
					}
					
					// When the items match by position, the bound collection is left alone and the
					// view does not redraw.
					if (HaveBreadCrumbsChanged(breadcrumbs))
					{
						BreadcrumbItems.Clear();
						// The one-millisecond delays yield between changes, and a
						// ScrollCrumbIntoView event follows each added item.
						await Task.Delay(1);
						foreach (var breadcrumb in breadcrumbs)
						{
							BreadcrumbItems.Add(breadcrumb);
                            await Task.Delay(1);							
                            EventAggregator.GetEvent<ScrollCrumbIntoView>().Publish();
                        }
					}
				}
				finally
				{
					// This is reached only after a successful WaitAsync, because the early return
					// for a failed wait comes before the try.
					breadcrumbControl.Release();
				}
			});
		}

		/// <summary>
		/// Determines whether [have bread crumbs changed] [the specified breadcrumbs].
		/// </summary>
		/// <param name="breadcrumbs">The breadcrumbs.</param>
		/// <returns>
		///   <c>true</c> if [have bread crumbs changed] [the specified breadcrumbs]; otherwise, <c>false</c>.
		/// </returns>
		private bool HaveBreadCrumbsChanged(List<BreadcrumbItem> breadcrumbs)
		{
			// A different count means a change. When counts match, position 0 compares only the
			// IsHome flags, position 1 only the IsRoot flags, and later positions only the Title
			// strings.
			if (BreadcrumbItems.Count() != breadcrumbs.Count())
				return true;

			int index = 0;
			foreach (var item in BreadcrumbItems)
			{
				if (index == 0)
				{
					// Both lists must hold a home item at the front; otherwise the trail counts as
					// changed.
					if (item.IsHome &&  breadcrumbs[index].IsHome)
					{
						index++;
						continue;
					}

					return true;
				}

				if (index == 1)
				{
					// Only the IsRoot flag is checked, so two different root documents at this
					// position compare as equal.
					if (item.IsRoot && breadcrumbs[index].IsRoot)
					{
						index++;
						continue;
					}

					return true;
				}

				// Titles are compared with string equality, so two null titles count as equal. For
				// [Home, Root, "Ch 1"] and [Home, Root, "Ch 2"] this returns true at index 2.
				if (item.Title == breadcrumbs[index].Title)
				{
					index++;
				}
				else
				{
					return true;
				}
			}
			return false;
		}
			
		/// <summary>
		/// Gets the root document.
		/// </summary>
		/// <returns></returns>
		private IDocument GetRootDocument()
		{
			// Reads the document from the web view service's table state rather than from the
			// position service.
			return docunetWebViewService.CurrentTableState.CurrentDocument;
		}

		/// <summary>
		/// Gets the parent section.
		/// </summary>
		/// <param name="connection">The connection.</param>
		/// <param name="child">The child.</param>
		/// <returns></returns>
        private TableContentSection GetParentSection(SQLiteConnection connection, TableContentSection child)
		{
			// In SQLite, "is" compares like "=" but also matches NULL. A null Parent is sent as an
			// empty string. FirstOrDefault gives null when no row matches, which ends the parent
			// walk in BuildBreadcrumbs.
			return connection
				.Query<TableContentSection>("select * from toc_section where toc_section.anchor is ? limit 1;", child.Parent ?? string.Empty).FirstOrDefault();
		}

        /// <summary>
        /// Prepares the document for viewer.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="fileName">Name of the file.</param>
        private async Task<bool> PrepareDocumentForViewer(IDocument document, string fileName)
        {
            // The start time is used only for the duration logged at the end.
            var start = DateTime.Now;
            // hide the audience stuff
            IsAudienceVisible = false;
            // The audience controls are reset before any check, so they stay hidden even when this
            // method returns false.
            RevealAudienceCategories = 0;
            ShowAudienceCategories = false;

            // For CrewNet documents the layers are fetched and announced on every call. A repeat
            // of the previous file name then returns true early, skipping the storage wait and the
            // index update.
            if (document.IsCrewNet())
            {
                await docunetWebViewService.GetAvailableLayersAsync();
                RaisePropertyChanged("EnableLayerSelection");
                // send Layers message
                NotifyLayers();
                if (PreviousFilename == fileName)
                {
                    return true;
                }
                
            }

            // The file name is recorded before any check, so a later false return still updates
            // it.
            PreviousFilename = fileName;   
            // Polls every 10 ms until storage reports it is initialised, with no timeout.
            while (!storageService.Initialised)
                await Task.Delay(10);

            if (document.IsBranding())
            {
                // A branding document needs a "mobilebranding" folder that holds
                // "clientHomeScreen.html". If either is missing, a warning is logged and the
                // method returns false.
                var contextFolder = await storageService.GetContextualCommonAsync(CancellationToken.None);
                if (await contextFolder.CheckExistsAsync("mobilebranding") == ExistenceCheckResult.NotFound)
                {
                    LoggerFacade.Log("No branding found", Category.Warn, Priority.High);
                    return false;
                }
                
                // The folder is known to exist here, so OpenIfExists simply opens it.
                var brandingFolder = await contextFolder.CreateFolderAsync("mobilebranding", CreationCollisionOption.OpenIfExists);
                if (await brandingFolder.CheckExistsAsync("clientHomeScreen.html") == ExistenceCheckResult.NotFound)
                {
                    LoggerFacade.Log("No clientHomeScreen found", Category.Warn, Priority.High);
                    return false;
                }
            }

            if (!document.IsBranding() && !document.IsCrewNet())
            {
                // Update CurrentIndex property
                var adjustedFilename = fileName.Replace("_search.html", ".html");
                var indexResult = docunetManualService.GetIndexForPage(document, adjustedFilename);

                // With no index found, the tab is left unchanged and the caller gets false.
                if (indexResult == null)
                {
                    LoggerFacade.LogWithExtra("Got index for page Failed",
                        new Dictionary<string, string>(){{"document", document.ToString()}, {"fileName", adjustedFilename}},
                        Category.Warn, Priority.High);
                    return false;
                }

                // The current tab's page index is set from the lookup's PageSequence.
                tabService.UpdateTabCurrentPageIndex(CurrentTab, indexResult.PageSequence);
                LoggerFacade.LogWithExtra("Got index for page",
                    new Dictionary<string, string>{{"index", indexResult.ToString()}, {"tableTitle", document.TableTitle}, 
                        {"filename", adjustedFilename}},
                    Category.Info, Priority.Low);
            }

            LoggerFacade.LogWithExtra("PrepareDocumentForViewer",
                new Dictionary<string, string>
                {
                    { "message", "Prepare document completed" },
                    { "time", Math.Round(DateTime.Now.Subtract(start).TotalSeconds, 3).ToString() },
                },
                Category.Info, Priority.Medium);
            
            return true;
        }

        /// <summary>
        /// Displays the document in web view.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="anchor">The anchor.</param>
        /// <param name="saveStateRequired">if set to <c>true</c> [save state required].</param>
        /// <param name="loadStateRequired">if set to <c>true</c> [load state required].</param>
		/// <param name="scrollSamePage">if set to <c>true</c> [scroll same page]</param>
		/// <param name="doNotLoad">if set to <c>true</c> [do not load]</param>
        private async Task<bool> DisplayDocumentInWebView(IDocument document, 
            string fileName, 
            string anchor, 
            bool saveStateRequired, 
            bool loadStateRequired, 
            bool scrollSamePage, 
            bool doNotLoad, 
            bool tocSelected, 
            bool isBranding, 
            bool isCrewNet,
            string stateToRestore = "",
            bool wantedAnchorNotFound = false)
        {
            var startTime = DateTime.Now;
            
            // Declared outside the try so the finally block can unhook the handler whatever
            // happens.
            WebViewTaskDelegate completionTask = null;

            LoggerFacade.LogWithExtra("DisplayDocumentInWebView",
                new Dictionary<string, string>
                {
                    { "document", document.ToString() }, 
                    { "fileName", fileName },
                    { "anchor", anchor },
                    { "saveStateRequired", saveStateRequired.ToString() },
                    { "loadStateRequired", loadStateRequired.ToString() },
                    { "doNotLoad", doNotLoad.ToString() },
                    { "tocSelected", tocSelected.ToString() },
                    { "isBranding", isBranding.ToString() },
                    { "isCrewNet", isCrewNet.ToString() },
                    { "stateToRestore", stateToRestore },
                },
                Category.Debug, Priority.High);
            
            // Waits up to two seconds for the page semaphore. On timeout it shows the web view
            // again, logs and returns false without touching the loading indicator.
            var acquired = await pageControl.WaitAsync(2_000);
            
            if (!acquired)
            {
                EventAggregator.GetEvent<ShowWebView>().Publish();
                LoggerFacade.Log("Unable to aquire semaphore to display page", Category.Debug, Priority.Medium);
                return false;
            }

            // The indicator is cleared here only by the refresh branch below.
            DisplayWebviewIndicator = true;
            
            var displayed = false;
            try
            {
                // The web view stays hidden during the load and is shown again after the finally
                // block.
                EventAggregator.GetEvent<HideWebView>().Publish();

                if (wantedAnchorNotFound)
                {
                    // The alert is awaited on the main thread, so loading pauses until the user
                    // dismisses it.
                    await MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        await pageDialogService.DisplayAlertAsync("Location not found", "The requested loction within the document could not be opened.",
                            "Dismiss");
                    });
                }

                // Fixed pause of 166 ms before the load begins.
                await Task.Delay(166);

                // The delegate keeps the load arguments; its ResultAsync is what this method
                // awaits for the outcome.
                completionTask = new WebViewTaskDelegate(this, document, positionService, fileName, anchor, loadStateRequired, tocSelected, stateToRestore);

                if (tocSelected)
                {
                    DisplayPageFilter.SetTocSelected();
                }

                // This return still runs the finally cleanup, but skips the completion log and the
                // ShowWebView publish that follow it, and yields false.
                if (docunetWebViewService.CurrentWebView == null)
                    return displayed;

                string resolvedFilename = string.Empty;
                // A CrewNet document always loads the fixed viewer page, whatever file name was
                // passed.
                if (!isCrewNet)
                {
                    resolvedFilename = docunetManualService.ResolveFilename(document, fileName);
                }
                else
                {
                    resolvedFilename = docunetManualService.ResolveFilename(document, "crewnetviewer.html");
                }



                // The handler is attached before the source changes, so a load that completes
                // quickly is still caught.
                docunetWebViewService.CurrentWebView.OnContentLoaded += completionTask.HandleOnContentLoaded;
                
                if (!isBranding && !isCrewNet)
                {
                    // Parse and store any unique references to PARA/BOX that are not already known.
                    await Task.Run(async () =>
                    {
                        await dataExpansionService.ExpandReferenceDataAsync(document, fileName, CancellationToken.None);
                    });
                }

                // The single & evaluates both sides. State is saved only when the web view already
                // shows a page and the caller asked for it.
                if (docunetWebViewService.CurrentWebView.Source != null & saveStateRequired)
                {
                    await docunetWebViewService.SaveCurrentPageStateBeforeNavigation();
                }
                
                var filename = docunetManualService.ResolveFilename(document, fileName);

                // With doNotLoad the web view's source is left unchanged.
                if (doNotLoad)
                {
                    completionTask.Clear();
                }
                else if (docunetWebViewService.CurrentWebView.Source != null 
                         && docunetWebViewService.CurrentWebView.Source.Equals(resolvedFilename)
                         && !scrollSamePage)
                {
                    docunetWebViewService.CurrentWebView.Refresh();
                    DisplayWebviewIndicator = false;
                }
                else
                {
                    // Setting the source starts navigation; its content-loaded event reaches the
                    // delegate attached above.
                    docunetWebViewService.CurrentWebView.Source = resolvedFilename;
                }
                
                // The delegate decides the result after the content-loaded event it handles.
                displayed = await completionTask.ResultAsync();
            }
            catch (OperationCanceledException e)
            {
                // ignored
            }
            catch (InvalidDocumentException e)
            {
                // A document that resolves to nothing has its active tab removed; displayed stays
                // false.
                LoggerFacade.LogException(e, "Failed to display document as it resolved to null");
                tabService.RemoveTab(positionService.CurrentActiveTab);
            }
            catch (Exception e)
            {
                LoggerFacade.LogException(e, "Failed to Display Page");
            }
            finally
            {
                // Whatever the outcome, this releases the semaphore, refreshes page information,
                // unhooks the handler if a web view is still present, resets
                // CheckforUpdatesFinished and raises ShowOpenOnlineButton.
                pageControl.Release();
                UpdatePageInformation(CurrentTab);
                if(completionTask != null && docunetWebViewService.CurrentWebView != null)
                    docunetWebViewService.CurrentWebView.OnContentLoaded -= completionTask.HandleOnContentLoaded;
                completionTask = null;

                docunetWebViewService.CheckforUpdatesFinished = false;
                RaisePropertyChanged("ShowOpenOnlineButton");
            }
            
            LoggerFacade.LogWithExtra("DisplayDocumentInWebView",
                new Dictionary<string, string>
                {
                    { "message", $"page display completed" },
                    { "time", Math.Round(DateTime.Now.Subtract(startTime).TotalSeconds, 3).ToString() },
                },
                Category.Info, Priority.Medium);
                
            
            // The web view is shown again, then a 250 ms pause follows before the result is
            // returned.
            EventAggregator.GetEvent<ShowWebView>().Publish();
            await Task.Delay(250);

            return displayed;
        }
        
        
        private bool FileNameEqualIgnoreSearch(string source, string filename)
        {
            // Returns false if either name is null. Otherwise both are normalised the same way
            // before an exact, case-sensitive comparison, so "a_search.html" matches "a.html".
            if ((source != null) && (filename != null))
            {
                string adjustedSource = source.Replace("_search.html", ".html");
                string adjustedFilename = filename.Replace("_search.html", ".html");
                return adjustedSource.Equals(adjustedFilename);
            }

            return false;
        }
        
        /// <summary>
        /// Gets the type of the current document for log.
        /// </summary>
        /// <returns></returns>
        private string GetCurrentDocTypeForLog()
        {
            // Gives "PDF" or "Structured" from the active tab's current document, and "Unknown"
            // when there is no tab, position or document.
            var pos = positionService.CurrentActiveTab?.CurrentPosition;
            var document = pos?.GetDocument();

            return (pos != null && document != null) 
                ? (document.IsPdf) ? "PDF" : "Structured"
                : "Unknown";
        }

        private void LayoutService_OnTabMaxSizeChanged(object sender, double e)
        {
            // Passes the layout service's sender and value straight on to OnTabMaxSizeChanged
            // subscribers; nothing happens when there are none.
            OnTabMaxSizeChanged?.Invoke(sender, e);
        }
    }
}
