/*
 * Keeps a list of document update history and records an event whenever a document is installed or
 * deleted.
 */
using System.Collections.Generic;
using Docunet.Model.AppData.Documents;
using Docunet.Model.Documents;

namespace Docunet.Services
{
    public interface IUpdateHistoryService
    {
        IList<DocumentUpdateHistory> UpdateHistories { get; }

        void AddDeleteHistoryEvent(IDocument document);

        void AddInstallHistoryEvent(IDocument document);
    }
}
