using System;
using Docunet.Model.DataInterfaces;
using Docunet.Model.Documents;
using Dordetro.Core.Model.AppData;

namespace Docunet.Model.AppData.Documents
{
    /// <summary>
    /// Realm class for a document update - this is created on every update so a 'delete' update
    /// can be stored and replayed when updating multiple history. Without this record, 
    /// multiple update histories could only write a single version of a document
    /// </summary>
    public class DocumentUpdateHistory : 
        AppDataBase, 
        IDocumentUpdateHistoryRecord
    {
        /// <summary>
        /// Copies of the document's values at the time of the action, not links to the document.
        /// </summary>
        private string code;
        private string updateReason;
        private string owner;
        private string revisionId;
        private string action;
        /// <summary>
        /// For normal entries this is the document's own install time; delete entries hold the
        /// moment the delete was recorded.
        /// </summary>
        private DateTimeOffset lastInstalled;
        private string tableTitle;
        private string tableDetail;

        public string Code
        {
            get { return this.code; }
            set
            {
                this.SetProperty(ref this.code, value);
            }
        }

        public string UpdateReason
        {
            get { return this.updateReason; }
            set
            {
                this.SetProperty(ref this.updateReason, value);
            }
        }

        public string Owner
        {
            get { return this.owner; }
            set
            {
                this.SetProperty(ref this.owner, value);
            }
        }

        public string RevisionId
        {
            get { return this.revisionId; }
            set
            {
                this.SetProperty(ref this.revisionId, value);
            }
        }

        public string Action
        {
            get { return this.action; }
            set
            {
                this.SetProperty(ref this.action, value);
            }
        }

        public DateTimeOffset LastInstalled
        {
            get { return this.lastInstalled; }
            set
            {
                this.SetProperty(ref this.lastInstalled, value);
            }
        }

        public string TableTitle
        {
            get { return this.tableTitle; }
            set
            {
                this.SetProperty(ref this.tableTitle, value);
            }
        }

        public string TableDetail
        {
            get { return this.tableDetail; }
            set
            {
                this.SetProperty(ref this.tableDetail, value);
            }
        }

        /// <summary>
        /// Create a document update history record for a document. This will record the action performed
        /// and copies the revision text and title so it's not lost after the entry is updated with a new revision
        /// </summary>
        /// <param name="document"></param>
        /// <returns></returns>
        public static DocumentUpdateHistory Create(IDocument document)
        {
            // The response title, revision text, reason and action are copied now, so the history
            // keeps them after the document moves to a new revision.
            DocumentUpdateHistory documentUpdate = new DocumentUpdateHistory()
            {
                Code = document.Code,
                UpdateReason = document.Response.UpdateReason,
                Owner = document.Owner,
                RevisionId = document.RevisionId,
                Action = document.Response.Action,
                LastInstalled = document.LastInstalled,
                TableTitle = document.Response.Title,
                TableDetail = document.Response.RevisionText
            };

            return documentUpdate;
        }

        /// <summary>
        /// Indicates to the update manager that the document should be deleted
        /// Rather than just adding or updating the original <see cref="Create(IDocument)"/> action
        /// </summary>
        /// <param name="document"></param>
        /// <returns></returns>
        public static DocumentUpdateHistory CreateDeleteEntry(IDocument document)
        {
            // Local time is taken when the delete entry is made. The implicit conversion to
            // DateTimeOffset carries the local offset.
            var time = DateTime.Now;
            // The action is fixed as "delete" rather than taken from the response, so a replay
            // removes the document even if the response says "update".
            DocumentUpdateHistory documentUpdate = new DocumentUpdateHistory()
            {
                Code = document.Code,
                UpdateReason = document.Response.UpdateReason,
                Owner = document.Owner,
                RevisionId = document.RevisionId,
                Action = "delete",
                LastInstalled = time,
                TableTitle = document.Response.Title,
                TableDetail = document.Response.RevisionText
            };
            return documentUpdate;
        }
    }
}
