/*
 * Declares layout-related Prism events for breadcrumbs, thumbnails, the image viewer, pins and the
 * popup top and bottom bars, plus two payload classes. PopUpBarStateChange is the payload of both
 * ShowHideTopContainerEvent and ShowHideBottomContainerEvent, so the same shape describes either
 * bar. ReloadTabsFromMetadataArgs bundles document and group lists for
 * ReloadTabsFromMetadataEvent. WebViewMarginsEvent reuses WebViewMarginsEventArgs from the
 * Docunet.Events namespace.
 */
using Docunet.Constants;
using Docunet.Model.AppData.Documents;
using Docunet.Model.AppData.Layout;
using Docunet.Model.Documents;
using Prism.Events;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Docunet.Events.Layout
{
    public class AddBreadcrumbItems : PubSubEvent<View> { }
    public class AndoridBottomBarEvent : PubSubEvent { }
    public class CategorySelectedEvent : PubSubEvent<AnnotationCategory> { }
    public class CloseImageViewer : PubSubEvent { }
    public class DeviceRotatedEvent : PubSubEvent<DisplayOrientation> { }
    public class HandlePDFThumbnailsEvent : PubSubEvent { }
    public class HideMasterEvent : PubSubEvent { }
    public class HideThumbnailsEvent : PubSubEvent { }
    /// <summary>
    /// Internal, so only code in this assembly can publish or subscribe to it.
    /// </summary>
    internal class HighlightThumbnailEvent : PubSubEvent { }
    public class MaskThumbnailsEvent : PubSubEvent { }
    public class PinChangedEvent : PubSubEvent<bool> { }
    public class PopUpBarStateChange
    {
        /// <summary>
        /// imPinned defaults to false, so new PopUpBarStateChange(true) describes a shown, unpinned
        /// bar. Both properties have public setters, and Prism hands the same object to every
        /// subscriber, so a change made by one subscriber is seen by the others.
        /// </summary>
        public PopUpBarStateChange(bool showMe, bool imPinned = false)
        {
            IsShown = showMe;
            IsPinned = imPinned;
        }
        public bool IsShown { get; set; }
        public bool IsPinned { get; set; }
    }

    public class PrepareThumbnailLoad : PubSubEvent { }
    public class RefreshStatusBar : PubSubEvent { }
    /// <summary>
    /// Has no constructor, so both lists stay null unless the publisher sets them in an object
    /// initializer; subscribers must handle null.
    /// </summary>
    public class ReloadTabsFromMetadataArgs
    {
        public IList<IDocumentResponse> Documents { get; set; }
        public IList<HGroupDocumentResponse> Groups { get; set; }
    }
    public class ReloadTabsFromMetadataEvent : PubSubEvent<ReloadTabsFromMetadataArgs> { }
    public class ResetImageViewer : PubSubEvent { }
    public class ResetPinsEvent : PubSubEvent { }
    public class RotateImageViewer : PubSubEvent { }
    public class ScrollCrumbIntoView : PubSubEvent { }
    public class SetBreadcrumbOrientation : PubSubEvent<ScrollOrientation> { }
    public class ShowBreadcrumbsEvent : PubSubEvent { }
    public class ShowHideBottomContainerEvent : PubSubEvent<PopUpBarStateChange>
    {
    }
    public class ShowHideTopContainerEvent : PubSubEvent<PopUpBarStateChange> { }
    public class UpdateThumbnailVisibility : PubSubEvent { }
    public class WebViewMarginsEvent : PubSubEvent<WebViewMarginsEventArgs> { }
    public class ZoomTranslateImageViewer : PubSubEvent<bool> { }
}
