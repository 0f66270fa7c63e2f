/*
 * Drives a web view's JavaScript from C#. Each method wraps one script in a JavascriptBundleArgs,
 * publishes it through Prism's InjectJavascriptEvent and awaits ResultAsync on that same object,
 * so its task completes only when the event's handler supplies a result. The string-returning
 * methods hand that result back unchanged. Most string arguments pass through
 * JsonConvert.SerializeObject to become escaped JavaScript literals, while a few methods splice
 * caller text in raw and need a ready-made JavaScript expression. Three methods publish from the
 * main thread; the rest publish on the calling thread.
 */
using Prism.Events;
using Docunet.Events;
using Docunet.Model.Webview;
using Docunet.Model;
using Docunet.Model.Documents;
using Xamarin.Essentials;
using System.Threading.Tasks;
using Docunet.Utilities;
using System.Collections.Generic;
using Newtonsoft.Json;
using System;

namespace Docunet.Services.Wrappers {
    public class JavascriptControllerService : IJavascriptControllerService {
        /// <summary>
        /// The only state held; every call publishes through it, and nothing is cached between
        /// calls.
        /// </summary>
        private readonly IEventAggregator EventAggregator;

        public JavascriptControllerService(IEventAggregator eventAggregator)
        {
            EventAggregator = eventAggregator;
        }

        public async Task HtmlTextZoom(double zoom)
        {
            // The zoom is formatted with the current culture and followed by %, so 120 gives
            // htmlTextZoom("120%"). The typeof guard keeps the script from throwing when the page
            // defines no htmlTextZoom.
            var args = new JavascriptBundleArgs($"if (typeof htmlTextZoom !== 'undefined') htmlTextZoom(\"{zoom}%\");");
            EventAggregator.GetEvent<InjectJavascriptEvent>().Publish(args);
            // Awaiting the same args object that was published ties this task to the script's
            // completion rather than to the publish call.
            await args.ResultAsync();
        }

        public async Task ZoomOut()
        {
            var args = new JavascriptBundleArgs($"zoomOut();");
            EventAggregator.GetEvent<InjectJavascriptEvent>().Publish(args);
            await args.ResultAsync();
        }

        public async Task ZoomIn()
        {
            var args = new JavascriptBundleArgs($"zoomIn();");
            EventAggregator.GetEvent<InjectJavascriptEvent>().Publish(args);
            await args.ResultAsync();
        }

        public async Task ZoomReset()
        {
            var args = new JavascriptBundleArgs($"zoomReset();");
            EventAggregator.GetEvent<InjectJavascriptEvent>().Publish(args);
            await args.ResultAsync();
        }

        public async Task<string> SaveState()
        {
            var args = new JavascriptBundleArgs($"saveState();");
            EventAggregator.GetEvent<InjectJavascriptEvent>().Publish(args);
            // The string the handler supplies as the script's result is returned as-is, with no
            // parsing.
            var result = await args.ResultAsync();
            return result;
        }

        public async Task<string> GetTitle()
        {
            // A bare expression rather than a function call; its value is what the handler reports
            // back.
            var args = new JavascriptBundleArgs($"document.title;");
            EventAggregator.GetEvent<InjectJavascriptEvent>().Publish(args);
            var result = await args.ResultAsync();
            return result;
        }

        public async Task<string> GetLayerState()
        {
            var args = new JavascriptBundleArgs($"getLayerState()");
            EventAggregator.GetEvent<InjectJavascriptEvent>().Publish(args);
            var result = await args.ResultAsync();
            return result;
        }

        public async Task UpdateLayers(string layer)
        {
            // SerializeObject turns the text into a quoted, escaped JavaScript string, e.g. a"b
            // becomes "a\"b", and a null argument is sent as "" instead of null.
            var args = new JavascriptBundleArgs($"updateLayers({JsonConvert.SerializeObject(layer ?? string.Empty)})");
            EventAggregator.GetEvent<InjectJavascriptEvent>().Publish(args);
            await args.ResultAsync();
        }

        public async Task DoEffectivity(string audience)
        {
            var args = new JavascriptBundleArgs($"doEffectivity({JsonConvert.SerializeObject(audience ?? string.Empty)})");
            EventAggregator.GetEvent<InjectJavascriptEvent>().Publish(args);
            await args.ResultAsync();
        }

        public async Task<string> IdAtTop()
        {
            var args = new JavascriptBundleArgs($"idAtTop();");
            EventAggregator.GetEvent<InjectJavascriptEvent>().Publish(args);
            var result = await args.ResultAsync();
            return result;
        }

        public async Task<string> AnnotationCreatedCallback(string annotation)
        {
            // Unlike most string parameters here, a null annotation is not replaced, so it reaches
            // the script as the literal null.
            var args = new JavascriptBundleArgs($"annotationCreatedCallback(" + JsonConvert.SerializeObject(annotation) + ")");
            EventAggregator.GetEvent<InjectJavascriptEvent>().Publish(args);
            var result = await args.ResultAsync();
            return result;
        }

        public async Task AnnotationDeletedCallback(int annotation)
        {
            // The int is inserted as a bare number, e.g. 42 gives annotationDeletedCallback(42).
            var args = new JavascriptBundleArgs($"annotationDeletedCallback({annotation})");
            EventAggregator.GetEvent<InjectJavascriptEvent>().Publish(args);
            await args.ResultAsync();
        }

        public async Task AnnotationUpdatedCallback(int annotation)
        {
            var args = new JavascriptBundleArgs($"annotationUpdatedCallback({annotation})");
            EventAggregator.GetEvent<InjectJavascriptEvent>().Publish(args);
            await args.ResultAsync();
        }

        public async Task AddAnnotationBookmark(Dictionary<string, string> bookmark)
        {
            // The dictionary is serialized as a JSON object literal, e.g. key id with value 5
            // gives addAnnotationBookmark({"id":"5"}).
            var args = new JavascriptBundleArgs($"addAnnotationBookmark(" + JsonConvert.SerializeObject(bookmark) + ")");
            EventAggregator.GetEvent<InjectJavascriptEvent>().Publish(args);
            await args.ResultAsync();
        }

        public async Task SetupAndCreateAnnotationAsync(string annotationInfo)
        {
            // annotationInfo is spliced in unquoted, so it must already be a valid JavaScript
            // expression, such as JSON object text.
            var args = new JavascriptBundleArgs($"setupAndCreateAnnotation({annotationInfo})");
            EventAggregator.GetEvent<InjectJavascriptEvent>().Publish(args);
            await args.ResultAsync();
        }

        public async Task DeleteAnnotation(string id)
        {
            // The id always goes out as a quoted JavaScript string, even when it holds only
            // digits, unlike the int-based deleted and updated callbacks.
            var args = new JavascriptBundleArgs($"deleteAnnotation({JsonConvert.SerializeObject(id ?? string.Empty)})");
            EventAggregator.GetEvent<InjectJavascriptEvent>().Publish(args);
            await args.ResultAsync();
        }

        public async Task<string> CanReattachAnnotation()
        {
            var args = new JavascriptBundleArgs($"canReattachAnnotation();");
            EventAggregator.GetEvent<InjectJavascriptEvent>().Publish(args);
            var result = await args.ResultAsync();
            return result;
        }

        public async Task ReattachAnnotation(string annotationJson)
        {
            // Same raw splicing as setupAndCreateAnnotation: annotationJson must be valid
            // JavaScript on its own.
            var args = new JavascriptBundleArgs($"reattachAnnotation({annotationJson});");
            EventAggregator.GetEvent<InjectJavascriptEvent>().Publish(args);
            await args.ResultAsync();
        }

        public async Task ConfirmDialogOk()
        {
            var args = new JavascriptBundleArgs($"confirmDialogOk()");
            EventAggregator.GetEvent<InjectJavascriptEvent>().Publish(args);
            await args.ResultAsync();
        }

        public async Task AlertDialogOk()
        {
            var args = new JavascriptBundleArgs($"alertDialogOk()");
            EventAggregator.GetEvent<InjectJavascriptEvent>().Publish(args);
            await args.ResultAsync();
        }

        public async Task LoadHTMLCallback(LoadHTMLObject html)
        {
            // The object is serialized to JSON with Newtonsoft's default settings and passed as a
            // literal argument.
            var args = new JavascriptBundleArgs($"loadHTMLCallback(" + JsonConvert.SerializeObject(html) + ");");
            EventAggregator.GetEvent<InjectJavascriptEvent>().Publish(args);
            await args.ResultAsync();
        }

        /// <summary>
        /// Identical to LoadHTMLCallback.
        /// </summary>
        public Task LoadHTML(LoadHTMLObject html) => LoadHTMLCallback(html);

        public async Task ScrollToAnchor(string anchor, bool tocSelected)
        {
            // The TOC flag on DisplayPageFilter is updated before the script is published, so it
            // is already in place when the event goes out.
            if (tocSelected)
            {
                DisplayPageFilter.SetTocSelected();
            }
            else
            {
                DisplayPageFilter.ClearTocSelected();
            }
            var args = new JavascriptBundleArgs($"scrollToAnchor({JsonConvert.SerializeObject(anchor ?? string.Empty)});");
            EventAggregator.GetEvent<InjectJavascriptEvent>().Publish(args);
            await args.ResultAsync();
        }

        public async Task WebkitTouchCallout()
        {
            // Sets the style directly instead of calling a page function; a value of none turns
            // off WebKit's long-press callout.
            var args = new JavascriptBundleArgs($"document.documentElement.style.webkitTouchCallout='none';");
            EventAggregator.GetEvent<InjectJavascriptEvent>().Publish(args);
            await args.ResultAsync();
        }

        public async Task SetupDisplayWithObject(string state, bool tocSelected)
        {
            if (tocSelected)
            {
                DisplayPageFilter.SetTocSelected();
            }
            else
            {
                DisplayPageFilter.ClearTocSelected();
            }
            // state is spliced in raw, so the caller must supply a complete JavaScript value, such
            // as serialized JSON.
            var args = new JavascriptBundleArgs($"setupDisplayWithObject(" + state + ");");
            EventAggregator.GetEvent<InjectJavascriptEvent>().Publish(args);
            await args.ResultAsync();
        }

        public async Task OpenPdfAsBase64(string base64string)
        {
            // Nothing quotes the argument here, so base64string must already carry its own quotes
            // to be a string literal in the script.
            var args = new JavascriptBundleArgs($"openPdfAsBase64(" + base64string + ");");
            EventAggregator.GetEvent<InjectJavascriptEvent>().Publish(args);
            await args.ResultAsync();
        }

        public async Task NightMode(string mode)
        {
            // mode is lowercased and inserted unquoted, so "True" gives nightMode(true); it must
            // not be null, because ToLower would throw.
            var args = new JavascriptBundleArgs($"nightMode(" + mode.ToLower() + ");");
            EventAggregator.GetEvent<InjectJavascriptEvent>().Publish(args);
            await args.ResultAsync();
        }

        public async Task<string> GetSearchIndex()
        {
            var args = new JavascriptBundleArgs($"getSearchIndex()");
            EventAggregator.GetEvent<InjectJavascriptEvent>().Publish(args);
            var result = await args.ResultAsync();
            return result;
        }

        public async Task<string> GetSearchHighlightCount(int pageSequence)
        {
            var args = new JavascriptBundleArgs($"getSearchHighlightCount({pageSequence})");
            EventAggregator.GetEvent<InjectJavascriptEvent>().Publish(args);
            var result = await args.ResultAsync();
            return result;
        }

        public async Task ScrollToAndHighlightChunkSearchLocation(ScrollHighlight scrollHighlight)
        {
            // The search location object is serialized into a JSON literal argument.
            var args = new JavascriptBundleArgs("scrollToAndHighlightChunkSearchLocation(" + JsonConvert.SerializeObject(scrollHighlight) + ")");
            EventAggregator.GetEvent<InjectJavascriptEvent>().Publish(args);
            await args.ResultAsync();
        }

        public async Task RotatePageToAngle(string request)
        {
            // request is inserted raw, e.g. as a JSON object string, and must form a valid
            // argument on its own; ZoomToFit follows the same rule.
            var args = new JavascriptBundleArgs($"rotatePageToAngle(" + request + ");");
            EventAggregator.GetEvent<InjectJavascriptEvent>().Publish(args);
            await args.ResultAsync();
        }

        public async Task ZoomToFit(string request)
        {
            var args = new JavascriptBundleArgs($"zoomToFit(" + request + ");");
            EventAggregator.GetEvent<InjectJavascriptEvent>().Publish(args);
            await args.ResultAsync();
        }

        public async Task InstantiateCrewnetViewer(string viewerjs)
        {
            // The caller's script is published verbatim, with no wrapping.
            var args = new JavascriptBundleArgs(viewerjs);
            EventAggregator.GetEvent<InjectJavascriptEvent>().Publish(args);
            await args.ResultAsync();
        }

        public async Task UpdateDeviceModel(string deviceModel)
        {
            var args = new JavascriptBundleArgs($"updateDeviceModel({JsonConvert.SerializeObject(deviceModel ?? string.Empty)});");
            EventAggregator.GetEvent<InjectJavascriptEvent>().Publish(args);
            await args.ResultAsync();
        }

        public async Task MediaPermission(bool granted)
        {
            // The flag chooses which of two window callbacks runs; neither callback is passed an
            // argument.
            string status = string.Empty;
            if (granted)
            {
                status = "window.fileUploadPermissionSuccessCallback();";
            }else
            {
                status = "window.fileUploadPermissionFailureCallback();";
            }
            var args = new JavascriptBundleArgs($"{status}");
            EventAggregator.GetEvent<InjectJavascriptEvent>().Publish(args);
            await args.ResultAsync();
        }

        public async Task SetPanelState(PinConfiguration pinConfig)
        {  
            // Publishing is marshalled onto the main thread, and the inner lambda's await means
            // the returned task completes only after the script result arrives.
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                var args = new JavascriptBundleArgs("setPanelState(" + JsonConvert.SerializeObject(pinConfig) + ");");
                EventAggregator.GetEvent<InjectJavascriptEvent>().Publish(args);
                await args.ResultAsync();
            });
        }

        public async Task<string> IsAlive()
        {
            var args = new JavascriptBundleArgs($"isAlive();");
            EventAggregator.GetEvent<InjectJavascriptEvent>().Publish(args);
            var result = await args.ResultAsync();
            return result;
        }

        public async Task SendTOCTitle(string id, string titleToSend)
        {
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                // id and title are serialized separately, so they arrive as two escaped string
                // arguments, with null sent as "".
                var args = new JavascriptBundleArgs($"window.tocTitleCallback({JsonConvert.SerializeObject(id ?? string.Empty)}, {JsonConvert.SerializeObject(titleToSend ?? string.Empty)});");
                EventAggregator.GetEvent<InjectJavascriptEvent>().Publish(args);
                await args.ResultAsync();
            });
        }

        public async Task UpdatePendingMessages(int count)
        {
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                // The count is inserted as a bare number, e.g. 3 gives
                // window.apiQueueLengthChange(3).
                var args = new JavascriptBundleArgs($"window.apiQueueLengthChange({count});");
                EventAggregator.GetEvent<InjectJavascriptEvent>().Publish(args);
                await args.ResultAsync();
            });
        }
    }
}
