using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Docunet.Model.Documents;
using PCLStorage;

namespace Docunet.Native
{
    /// <summary>
    /// Reads what the previous Docunet application left on the device, so it can be imported.
    /// Progress callbacks take (reset, bytes, message).
    /// </summary>
    public interface IDocunetImportAdapter
    {
        bool CanImportFromPreviousApplication();

        /// <summary>
        /// Deletes the previous application's data; documents too when all is true.
        /// </summary>
        void DeleteOldData(bool all);

        Task<IEnumerable<IDocumentResponse>> GetExistingDocumentResponses(IFolder documentsFolder, Func<bool, long, string, Task> progress);

        Task MoveManualData(IFolder documentsFolder, Func<bool, long, string, Task> progress);

        (string username, string session, string hubEndPoint) GetLegacyUserProfile();

        string GetPreviousMobileEndPoint();
    }
}
