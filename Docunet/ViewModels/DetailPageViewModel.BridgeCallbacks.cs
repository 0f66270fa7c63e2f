/*
 * Callbacks that the detail page runs when the web view reports an action through a
 * DordetroActionHandler, whose Json, Title, Message, Okay and Cancel carry the payload. The
 * before-DOM and scroll handlers follow one path: refresh the available layers, raise
 * EnableLayerSelection, notify layers, move the position service to the reported anchor, then
 * rebuild breadcrumbs. The dialog handlers show a native alert and then acknowledge it back to the
 * JavaScript controller. Opening an external file goes through a storage permission check before
 * the app launcher is called.
 */
using Docunet.Events;
using Docunet.Events.Table;
using Docunet.Model;
using Docunet.Model.Documents;
using Docunet.Model.Webview;
using Docunet.Services;
using Docunet.Services.Extras;
using Docunet.Utilities;
using Newtonsoft.Json.Linq;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Prism.Logging;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using DocunetDocument = Docunet.Model.AppData.Documents.CrewNetDocument;
using PermissionStatus = Plugin.Permissions.Abstractions.PermissionStatus;

namespace Docunet.ViewModels
{
    public partial class DetailPageViewModel : ViewModelBase, IPageDisplayer, IDestructible
    {
        /// <summary>
        /// Layers are fetched before the property change is raised, so bindings re-read
        /// EnableLayerSelection after the new layers are known.
        /// </summary>
        private async Task OnBeforeDOMInitializedAsync(DordetroActionHandler handler)
        {
            await docunetWebViewService.GetAvailableLayersAsync();
            RaisePropertyChanged("EnableLayerSelection");

            NotifyLayers();

            BuildBreadcrumbs();
            CloseMasterDisplayIfNotPinned();

            //don't scroll if toc - there are cases where this gets called after the user has gone into toc mode.......
            if (DisplayPageFilter.IsTocSelected())
            {
                // Returning here leaves the position service on whatever anchor it already held.
                return;
            }
            // The payload is parsed only after the TOC check, so TOC mode never reads it.
            var onScroll = handler.Json.ToObject<OnScroll>();
            await positionService.UpdateAnchorOnCurrentPosition(onScroll.Anchor);
        }
      
        /// <summary>
        /// Triggered after a scroll event and contains the current first visiable anchor in the body. We use this to update state. 
        /// </summary>
        /// <param name="handler">The scroll actionHandler.</param>
        private async Task OnScroll(DordetroActionHandler handler)
        {
            
            // A null CurrentTab makes this expression null, so it also takes this anchor-tracking
            // branch.
            if(!(this.CurrentTab?.CurrentPosition.GetDocument() is DocunetDocument))
            {
                OnScroll onScroll = handler.Json.ToObject<OnScroll>();
                var checkedAnchor = positionService.CurrentAnchor; 
                // This falls back to an empty string when the table state or its current section
                // is missing.
                var tocScrolledAnchor = docunetWebViewService?.CurrentTableState?.CurrentSection?.Anchor ?? string.Empty;
                await docunetWebViewService.GetAvailableLayersAsync();
                RaisePropertyChanged("EnableLayerSelection");
                NotifyLayers();

                // The update is skipped only when both the tracked anchor and the TOC section
                // anchor already equal the reported one. Example: both are "a" and the scroll
                // reports "a", so nothing happens; if the scroll reports "b", it is logged and the
                // position moves to "b".
                if (checkedAnchor != onScroll.Anchor || tocScrolledAnchor != onScroll.Anchor)
                {
                    LoggerFacade.LogWithExtra("Scroll",
                    new Dictionary<string, string>
                    {
                        {"Anchor", onScroll.Anchor }
                    },
                    Category.Info,
                    Priority.Medium);
                    await positionService.UpdateAnchorOnCurrentPosition(onScroll.Anchor);
                    // Notices and revisions are refreshed only after the anchor has moved.
                    HandleNoticesAndRevisions(string.Empty);
                }
            } else
            {
                // For these documents a scroll does not track anchors; it publishes
                // NavigateCrewNetToTOC instead.
                if (CurrentTab.CurrentPosition.GetDocument() is DocunetDocument)
                {
                    EventAggregator.GetEvent<NavigateCrewNetToTOC>().Publish();
                }
            }
            // Breadcrumbs are rebuilt on both branches.
            BuildBreadcrumbs();
        }

        /// <summary>
        /// Because this is async void, the caller cannot await the highlight or see its exceptions.
        /// </summary>
        private async void OnSearchHighlight(DordetroActionHandler handler)
        {
            SearchHighlight searchHighlight = handler.Json.ToObject<SearchHighlight>();
            await docunetWebViewService.SearchHighlight(searchHighlight);
        }

        private async void OnReferenceClick(DordetroActionHandler handler)
        {
            await HandleReference(handler.Json);
        }

        private async Task OnConfirmDialog(DordetroActionHandler handler)
        {
            // Only an accepted dialog is reported to JavaScript; on cancel nothing is sent back.
            bool confirmed = await pageDialogService.DisplayAlertAsync(handler.Title, handler.Message, handler.Okay, handler.Cancel);
            if (confirmed)
            {
                await javascriptControllerService.ConfirmDialogOk();
            }
        }

        private async Task OnAlertDialog(DordetroActionHandler handler)
        {
            // An empty title and "OK" are used whenever the handler's values are null or empty.
            string title = string.Empty;
            string okay = "OK";
            if (!string.IsNullOrEmpty(handler.Title))
            {
                title = handler.Title;
            }
            if (!string.IsNullOrEmpty(handler.Okay))
            {
                okay = handler.Okay;
            }
            // Each service is checked on its own, so JavaScript still gets its acknowledgement
            // when there is no dialog service.
            if (pageDialogService != null)
            {
                await pageDialogService.DisplayAlertAsync(title, handler.Message, okay);
            }
            if (javascriptControllerService != null)
            {
                await javascriptControllerService.AlertDialogOk();
            }
        }

        private void OnAnnotationHighlightSelected(MarshalledAnnotationResult currentActiveAnnotation)
        {
            LoggerFacade.LogWithExtra("annotationHighlightSelected",
            new Dictionary<string, string>
            {
                {"Action", "Scrolling" }
            },
            Category.Info,
            Priority.Medium);
            EventAggregator.GetEvent<ScrollToActiveAnnotation>().Publish(currentActiveAnnotation);
        }

        private async Task OpenExternalFileAsync(string path)
        {
            await LaunchExternalFile(path);
        }

        private async Task OpenHyperlinkAsync(Hyperlink hyperlink)
        {
            // The Uri constructor throws on a null or malformed Href before anything is launched.
            await Launcher.OpenAsync(new Uri(hyperlink.Href));
        }

        private async Task UpdateTabStateAsync(long pageIndex, string fileName)
        {
            // The page count comes from the current position, while the state is built for the
            // given file name.
            tabService.UpdateTabStateInfo(CurrentTab, CurrentTab.CurrentPosition.PageCount, pageIndex, await GetStateForPage(CurrentTab, fileName, false, null));
        }

        private async Task LoadHtmlCallbackAsync(LoadHTMLObject htmlObject)
        {
            await javascriptControllerService.LoadHTMLCallback(htmlObject);
        }

        /// <summary>
        /// Returns true once the launch has been requested, and false when permission is refused or
        /// the permission calls throw.
        /// </summary>
        private async Task<bool> LaunchExternalFile(string path)
        {
            try
            {
                PermissionStatus status = await CrossPermissions.Current.CheckPermissionStatusAsync<StoragePermission>();
                if (status != PermissionStatus.Granted)
                {
                    // The explanation dialog appears only when the platform asks for a rationale,
                    // and it is shown before the request.
                    if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Storage))
                    {
                        await pageDialogService.DisplayAlertAsync("Storage Permission", "To open this file DocuNet requires access to the file system.", "OK");
                    }
                    status = await CrossPermissions.Current.RequestPermissionAsync<StoragePermission>();
                }

                // Unknown is treated like Granted, so the launch continues when the status cannot
                // be determined.
                if (status != PermissionStatus.Granted && status != PermissionStatus.Unknown)
                {
                    await pageDialogService.DisplayAlertAsync("Storage Denied", "Can not continue, Please try and open the file again.", "OK");
                    return false;
                }
            }
            catch (Exception)
            {
                // An exception from any permission call ends in this alert and no launch.
                // LaunchApp sits outside the try, so its own exceptions reach the caller.
                await pageDialogService.DisplayAlertAsync("Storage Denied", "There was an issue with adding the permission. Please try again.", "OK");
                return false;
            }

            await AppService.LaunchApp(path, storageService);
            return true;
        }
    }
}
