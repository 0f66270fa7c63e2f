using Docunet.Model.Documents;

namespace Docunet.Model.DataInterfaces
{
    /// <summary>
    /// The stored fields of one position in a tab. The document is kept by id (DocumentId,
    /// HDocumentId or CrewNetDocumentId) and resolved when the position is read back.
    /// </summary>
    public interface ITabHistoryRecord
    {
        string Id { get; set; }
        string Owner { get; set; }
        string Filename { get; set; }
        string Anchor { get; set; }
        long PageCount { get; set; }
        long PageIndex { get; set; }
        string State { get; set; }
        string DocumentId { get; set; }
        string HDocumentId { get; set; }
        string CrewNetDocumentId { get; set; }
        string SearchPhrase { get; set; }
        bool ExactPhrase { get; set; }

        /// <summary>
        /// The document this position is in, or null when none resolves.
        /// </summary>
        IDocument GetDocument();
    }
}
