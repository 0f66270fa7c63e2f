using System;
using System.Threading.Tasks;

namespace Docunet.Services {

    /// <summary>
    /// Service that you can stop and start, searches documents on the device and returns
    /// any that are old and can be discarded to free up memeory
    /// </summary>
    public interface IDocumentCleaner {
        /// <summary>
        /// Completion and failure are separate events, so subscribe to both to learn when a run
        /// ends.
        /// </summary>
        event EventHandler CleanupCompleted;
        event EventHandler CleanupFailed;
        event EventHandler CleanupStatusChanged;

        string StatusMessage { get; set; }

        Task CleanDocuments();
    }
}
