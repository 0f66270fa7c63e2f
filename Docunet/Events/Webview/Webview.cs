/*
 * Declares web view events and their payloads. CloseDocumentTabEvent, DisplayPageEvent and
 * DisplayPageEventArgs are obsolete with error set, so any reference to them fails to compile.
 * DisplayPageEventArgs uses the same completion pattern as CompactManualAwaiter, except that
 * Finished passes a bool result back to the awaiting publisher. CompletableCloseTab instead
 * exposes its TaskCompletionSource as a settable property.
 */
using Docunet.Behaviours;
using Docunet.Model.AppData.Documents;
using Docunet.Model.AppData.Layout;
using Docunet.Model.Documents;
using Prism.Events;
using System;
using System.Threading.Tasks;

namespace Docunet.Events.Webview
{
    /// <summary>
    /// TaskCompletion is not created here and stays null unless the publisher assigns one.
    /// </summary>
    public class CompletableCloseTab
    {
        public string Code { get; set; }
        public string RevisionId { get; set; }
        public string Owner { get; set; }
        public TaskCompletionSource<bool> TaskCompletion { get; set; }
        public bool Activate { get; set; }
        public bool Create { get; set; }
    }

    [Obsolete("Use Position Service", true)]
    public class CloseDocumentTabEvent : PubSubEvent<CompletableCloseTab>{}
    public class DefaultPdfScaleEvent : PubSubEvent { }
    /// <summary>
    /// Internal, so it is only visible inside this assembly.
    /// </summary>
    internal class DisplayCrewNetPageEvent : PubSubEvent<CrewNetDocument> { }

    [Obsolete("Use Position Service", true)]
    public class DisplayPageEvent : PubSubEvent<DisplayPageEventArgs> { }

    [Obsolete("Use Position Service", true)]
    public class DisplayPageEventArgs
    {
        private readonly TaskCompletionSource<bool> completionTask = new TaskCompletionSource<bool>();

        public readonly IDocument Document;
        public readonly string FileName;
        /// <summary>
        /// Anchor is the only field that is not readonly, so it alone can be changed after
        /// construction.
        /// </summary>
        public string Anchor;
        public readonly bool SaveStateRequired = true;
        public readonly bool LoadStateRequired;
        public readonly bool ScrollSamePage = true;
        public readonly bool DoNotLoad;
        public readonly bool TocSelected;

        /// <summary>
        /// Only document, fileName and anchor are required; the other flags default to true for
        /// save state and same-page scrolling and false for the rest.
        /// </summary>
        public DisplayPageEventArgs(IDocument document,
            string fileName,
            string anchor,
            bool saveStateRequired = true,
            bool loadStateRequired = false,
            bool scrollSamePage = true,
            bool doNotLoad = false,
            bool tocSelected = false)
        {
            Document = document;
            FileName = fileName;
            Anchor = anchor;
            SaveStateRequired = saveStateRequired;
            LoadStateRequired = loadStateRequired;
            ScrollSamePage = scrollSamePage;
            DoNotLoad = doNotLoad;
            TocSelected = tocSelected;
        }

        /// <summary>
        /// Only the first call sets the awaited result; later calls are ignored by TrySetResult.
        /// </summary>
        public void Finished(bool result) => completionTask.TrySetResult(result);
        public Task<bool> ResultAsync() => completionTask.Task;
    }

    public class HideWebView : PubSubEvent { }
    public class ShowWebView : PubSubEvent { }
}
