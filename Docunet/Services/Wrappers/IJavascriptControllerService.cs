/*
 * Defines the bridge between native code and the viewer's script: every method is asynchronous,
 * and those returning Task<string> read a value back, such as layer state, title, saved state or a
 * liveness check. Calls cover annotations, dialogs, zoom and rotation, search highlighting, night
 * mode, layers, PDF loading and panel state.
 */
using System.Threading.Tasks;
using Docunet.Model;
using Docunet.Model.Webview;

namespace Docunet.Services.Wrappers
{
    public interface IJavascriptControllerService
    {
        Task AddAnnotationBookmark(System.Collections.Generic.Dictionary<string, string> bookmark);

        /// <summary>
        /// Takes and returns a string, while the deleted and updated callbacks take an int.
        /// </summary>
        Task<string> AnnotationCreatedCallback(string annotation);

        Task AnnotationDeletedCallback(int annotation);

        Task AnnotationUpdatedCallback(int annotation);

        Task<string> CanReattachAnnotation();

        Task ConfirmDialogOk();

        Task AlertDialogOk();

        Task DeleteAnnotation(string id);

        Task DoEffectivity(string audience);

        Task<string> GetLayerState();

        Task<string> GetSearchHighlightCount(int pageSequence);

        Task<string> GetSearchIndex();

        Task<string> GetTitle();

        Task HtmlTextZoom(double zoom);

        Task<string>IdAtTop();

        Task LoadHTMLCallback(LoadHTMLObject html);

        /// <summary>
        /// Answers the viewer's LoadHTML request with the page (the same call as LoadHTMLCallback).
        /// </summary>
        Task LoadHTML(LoadHTMLObject html);

        Task NightMode(string mode);

        Task ReattachAnnotation(string annotationJson);

        Task RotatePageToAngle(string request);

        Task<string> SaveState();

        Task ScrollToAnchor(string anchor, bool tocSelected);

        Task ScrollToAndHighlightChunkSearchLocation(ScrollHighlight scrollHighlight);

        Task SetupAndCreateAnnotationAsync(string annotationInfo);

        Task SetupDisplayWithObject(string state, bool tocSelected);

        Task InstantiateCrewnetViewer(string viewerjs);

        Task UpdateLayers(string layer);

        Task WebkitTouchCallout();

        Task ZoomIn();

        Task ZoomOut();

        Task ZoomReset();

        Task ZoomToFit(string request);

        /// <summary>
        /// The PDF goes across as one base64 string, so the whole file is held in memory as text,
        /// about four thirds of its size.
        /// </summary>
        Task OpenPdfAsBase64(string base64string);

        Task UpdateDeviceModel(string deviceModel);

        Task MediaPermission(bool granted);

        Task SetPanelState(Docunet.Model.Documents.PinConfiguration pinConfig);

        Task<string> IsAlive();

        Task SendTOCTitle(string id, string titleToSend);

        Task UpdatePendingMessages(int count);
    }
}
