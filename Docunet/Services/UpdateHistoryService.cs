/*
 * Records document delete and install events as DocumentUpdateHistory rows, each with a fresh GUID
 * id and fields copied from the document and its Response. Each event is written through the
 * persistence service first and then appended to the in-memory list exposed as UpdateHistories.
 * That list starts empty and is not loaded from storage here, so it holds only events recorded by
 * this instance.
 */
using Docunet.Model.AppData.Documents;
using Docunet.Model.Documents;
using Prism.Logging;
using System;
using System.Collections.Generic;
using Dordetro.Core.Interfaces;
using Dordetro.Core.Services.Interfaces;

namespace Docunet.Services
{
    /// <summary>
    /// A service to log document history
    /// </summary>
    public class UpdateHistoryService : IUpdateHistoryService
    {
        private readonly IPersistenceService persistenceService;
        private readonly ILoggingService loggingService;
        /// <summary>
        /// UpdateHistories exposes this list itself, so callers can modify it.
        /// </summary>
        private List<DocumentUpdateHistory> updateHistories = new List<DocumentUpdateHistory>();

        public UpdateHistoryService(IPersistenceService persistenceService, ILoggingService loggingService)
        {
            this.persistenceService = persistenceService;
            this.loggingService = loggingService;
        }

        public IList<DocumentUpdateHistory> UpdateHistories => updateHistories;

        /// <summary>
        /// The action is the fixed string "delete" and the timestamp is the current time;
        /// document.Response must be non-null.
        /// </summary>
        public void AddDeleteHistoryEvent(IDocument document)
        {
            var temp = new DocumentUpdateHistory
            {
                Id = Guid.NewGuid().ToString(),
                Code = document.Code,
                UpdateReason = document.Response.UpdateReason,
                Owner = document.Owner,
                RevisionId = document.RevisionId,
                Action = "delete",
                LastInstalled = DateTime.Now,
                TableTitle = document.Response.Title,
                TableDetail = document.Response.RevisionText
            };
            // If CreateRecord throws, the event is not added to the list.
            persistenceService.CreateRecord(temp);
            UpdateHistories.Add(temp);
        }

        /// <summary>
        /// Unlike the delete event, the action and timestamp come from the document:
        /// Response.Action and LastInstalled.
        /// </summary>
        public void AddInstallHistoryEvent(IDocument document)
        {
            var temp = new DocumentUpdateHistory
            {
                Id = Guid.NewGuid().ToString(),
                Code = document.Code,
                UpdateReason = document.Response.UpdateReason,
                Owner = document.Owner,
                RevisionId = document.RevisionId,
                Action = document.Response.Action,
                LastInstalled = document.LastInstalled,
                TableTitle = document.Response.Title,
                TableDetail = document.Response.RevisionText
            };
            persistenceService.CreateRecord(temp);
            UpdateHistories.Add(temp);
        }
    }
}
