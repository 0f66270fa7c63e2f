/*
 * Names the events the web viewer reports over the bridge, and gives each constant a value equal
 * to its own name, so an event read from the viewer can be matched against these constants
 * directly.
 */
namespace Docunet.Model.Documents
{
    /// <summary>
    /// The values of DordetroActionHandler.Event: what the web viewer reports to the app
    /// (DetailPageViewModel.Handler_Bridge).
    /// </summary>
    public static class DordetroBridgeEvents
    {
        /// <summary>
        /// A C# switch over these constants matches only exact, case-sensitive text, so an event
        /// sent as "onready" would match no case.
        /// </summary>
        public const string OnReady = "OnReady";
        public const string HidePanels = "HidePanels";
        public const string ShowPanels = "ShowPanels";
        public const string OnScroll = "OnScroll";
        public const string LoadPage = "LoadPage";
        public const string CallApi = "CallApi";
        public const string TOCTitle = "TOCTitle";
        public const string FilePermission = "FilePermission";
        public const string ReadCrewNet = "ReadCrewNet";
        public const string SearchHighlight = "SearchHighlight";
        public const string OnBodyClick = "OnBodyClick";
        public const string ActionHandler = "ActionHandler";
        /// <summary>
        /// Annotation changes come as three separate events: created, deleted and updated.
        /// </summary>
        public const string AnnotationCreated = "AnnotationCreated";
        public const string ConfirmDialog = "ConfirmDialog";
        public const string AlertDialog = "AlertDialog";
        public const string AnnotationDeleted = "AnnotationDeleted";
        public const string AnnotationUpdated = "AnnotationUpdated";
        public const string AnnotationHighlightSelected = "AnnotationHighlightSelected";
        public const string LoadHTML = "LoadHTML";
        public const string DebugLog = "DebugLog";
    }
}
