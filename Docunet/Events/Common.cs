/*
 * Declares the Prism pub/sub event types that let components signal one another through the event
 * aggregator instead of holding direct references. Each type is fetched with GetEvent, and
 * subscribers receive whatever is passed to Publish. Events derived from plain PubSubEvent carry
 * no payload, and the generic ones carry the type given as their argument. Two payloads are
 * declared here. CompactManualAwaiter lets the publisher of CompactManualsEvent wait until a
 * subscriber reports it has finished. WebViewMarginsEventArgs is the payload of
 * WebViewMarginsEvent in Docunet.Events.Layout.
 */
using Docunet.Behaviours;
using Docunet.Constants;
using Docunet.Model.AppData.Documents;
using Docunet.Model.AppData.Layout;
using Docunet.Model.Documents;
using Docunet.Model.Webview;
using Docunet.Services.Extras;
using static Docunet.Services.StaticMethods;
using Microsoft.AppCenter.Crashes;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dordetro.Core.Model.AppData;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Docunet.Events
{
    public class AcceptScrimInputEvent : PubSubEvent { }
    public class ActivateTabAnnotationsEvent : PubSubEvent { }
    public class AdjustMasterEvent : PubSubEvent<int> { }
    public class AnnotationsCategoryRequestedEvent : PubSubEvent<MarshalledAnnotationResult> { }
    public class BuildTagListEvent : PubSubEvent { }
    public class ChangeSearchFilterEvent : PubSubEvent<int> { }
    public class ClearUpdatesFilterEvent : PubSubEvent { }
    public class ClosePopupEvent : PubSubEvent { }

    /// <summary>
    /// A one-shot completion signal sent as the CompactManualsEvent payload. The publisher awaits
    /// ResultAsync and a subscriber calls Finished when its work is done. If no subscriber ever
    /// calls Finished, the awaited task never completes, so a publisher that awaits without a
    /// timeout waits indefinitely.
    /// </summary>
    public class CompactManualAwaiter
    {
        /// <summary>
        /// Created with the instance, so each payload can complete only once; a new awaiter is
        /// needed for each publish.
        /// </summary>
        private readonly TaskCompletionSource<bool> completionTask = new TaskCompletionSource<bool>();
        /// <summary>
        /// TrySetResult rather than SetResult, so a second call, for example from a second
        /// subscriber, returns false instead of throwing InvalidOperationException.
        /// </summary>
        public void Finished() => completionTask.TrySetResult(true);
        /// <summary>
        /// Returns the same task on every call; it completes with true as soon as Finished first
        /// runs.
        /// </summary>
        public Task<bool> ResultAsync() => completionTask.Task;
    }

    public class CompactManualsEvent : PubSubEvent<CompactManualAwaiter> { }
    public class DeclineScrimInputEvent : PubSubEvent { }
    public class DisableOrEnableCheckAndInstallEvent : PubSubEvent { }
    public class DisplayManageProfilesEvent : PubSubEvent { }
    public class FilterHDocumentsEvent : PubSubEvent<bool> { }
    public class FullScreenEvent : PubSubEvent<bool> { }
    public class HandleNightModeChangedEvent : PubSubEvent<bool> { }
    public class HandleTextZoomEvent : PubSubEvent<double> { }
    public class HideScrimEvent : PubSubEvent { }
    public class HighlightAndScrollDocumentEvent : PubSubEvent { }
    public class HighlightDocumentEvent : PubSubEvent<string> { }
    public class InjectJavascriptEvent : PubSubEvent<JavascriptBundleArgs> { }
    public class JumpToPreviousAnnotationEvent : PubSubEvent { }
    public class MasterOnAppearingEvent : PubSubEvent { }
    /// <summary>
    /// The payload is a Type, not a page instance, so the publisher names the page class without
    /// constructing it.
    /// </summary>
    public class NavigateDetailToPage : PubSubEvent<Type> { }
    public class NavigateToMangeProfilesEvent : PubSubEvent { }
    public class NavigateToProfileEvent : PubSubEvent<UserProfile> { }
    public class NewGenDeviceEvent : PubSubEvent { }
    public class NextHighlightSearchEvent : PubSubEvent { }
    public class OnScrollEndedEvent : PubSubEvent { }
    public class OnScrollEvent : PubSubEvent { }
    public class OnStartupCompleteEvent : PubSubEvent { }
    public class PinorUnpinLeftPaneEvent : PubSubEvent<bool> { }
    public class PreviousHighlightSearchEvent : PubSubEvent { }
    public class PortraitInstantiatonEvent : PubSubEvent { }
    public class RefreshCurrentTab : PubSubEvent { }
    public class ReloadWebviewEvent : PubSubEvent { }
    /// <summary>
    /// This and the two following remove events carry the whole batch as one list, so one publish
    /// covers many nodes.
    /// </summary>
    public class RemoveInstallNodeEvent : PubSubEvent<List<IHGroupResponse>> { }
    public class RemoveNodeEvent : PubSubEvent<List<IHGroupItem>> { }
    public class RemoveUpdateNodeEvent : PubSubEvent<List<IHGroupResponse>> { }
    public class RequestAnnotationFilterEvent : PubSubEvent { }
    public class ResetCronScheduler : PubSubEvent { }
    public class ReverseArrowsOnAnnotationDropdownEvent : PubSubEvent<AnnotationCategory> { }
    public class ReverseArrowsOnDropdownEvent : PubSubEvent<string> { }
    public class ScrollToActiveAnnotation : PubSubEvent<MarshalledAnnotationResult> { }
    public class SearchFilterEvent : PubSubEvent { }
    public class SelectCurrentPageEvent : PubSubEvent { }
    public class SelectPDFThumbnailEvent : PubSubEvent<int> { }
    public class SetAnnotationResultsEvent : PubSubEvent { }
    public class ShowLeftPaneEvent : PubSubEvent { }
    public class ShowLeftPaneNoPinEvent : PubSubEvent<bool> { }
    public class ShowLeftPaneUnpinnedEvent : PubSubEvent { }
    public class ShowLibraryAndDisplayDocumentEvent : PubSubEvent<IDocument> { }
    public class ShowMasterEvent : PubSubEvent { }
    public class ShowPubHubPopup : PubSubEvent { }

    public class ShowScrimEvent : PubSubEvent { }
    public class SplitModeChangedEvent : PubSubEvent<ScreenSplitMode> { }
    public class SyncAnnotationsEvent : PubSubEvent { }
    public class TagsChangedEvent : PubSubEvent { }
    public class ToggleBottomPaneEvent : PubSubEvent { }
    public class ToggleLeftPinEvent : PubSubEvent { }
    public class TurnOffCurrentDocumentToggleEvent : PubSubEvent { }
    public class UpdateAnnotationResultsEvent : PubSubEvent { }
    public class UpdateCrewNetGroupUnreadCount : PubSubEvent<CrewNetDocument> { }
    public class UpdateDetailEvent : PubSubEvent<string> { }
    public class UpdateSearchColorEvent : PubSubEvent<MarshalledSearchResult> { }
    public class URISchemeEvent : PubSubEvent { }

    /// <summary>
    /// Whether the web view keeps a margin for the top and bottom bars (a pinned bar takes space).
    /// </summary>
    public class WebViewMarginsEventArgs : EventArgs
    {
        /// <summary>
        /// Both flags are set only here and exposed through get-only properties, so a published
        /// instance cannot be altered by any subscriber.
        /// </summary>
        public WebViewMarginsEventArgs(bool topMargin, bool bottomMargin)
        {
            TopMargin = topMargin;
            BottomMargin = bottomMargin;
        }
        public bool TopMargin { get; }
        public bool BottomMargin { get; }
    }
}
