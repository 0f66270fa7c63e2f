/*
 * A single navigation history entry: where a document was open (anchor, page index and count,
 * filename, state, search phrase). It can point at three kinds of document, each stored as an id
 * and loaded lazily through the document service on first read, then cached. Setting a document
 * object also writes its id, so only the ids need persisting. GetDocument picks the first
 * non-empty id in the order DocumentId, CrewNetDocumentId, HDocumentId.
 */
using Prism.Mvvm;
using Dordetro.Core.Model.AppData;
using Docunet.Extensions;
using Prism.Unity;
using Docunet.Services;
using Docunet.Model.AppData.Documents;
using Docunet.Model.DataInterfaces;

namespace Docunet.Model.AppData.Layout
{
    public class TabHistory : AppDataBase, ITabHistoryRecord
    {
        public string Owner { get { return owner; } set { SetProperty(ref owner, value); } }
        private string owner;

        public string Filename { get { return fileName; } set { SetProperty(ref fileName, value); } }
        private string fileName;

        public string Anchor { get { return anchor; } set { SetProperty(ref anchor, value); } }
        private string anchor;

        public long PageCount { get { return pageCount; } set { SetProperty(ref pageCount, value); } }
        private long pageCount;

        public long PageIndex { get { return pageIndex; } set { SetProperty(ref pageIndex, value); } }
        private long pageIndex;

        public string State { get { return state; } set { SetProperty(ref state, value); } }
        private string state;

        public string DocumentId { get { return documentId; } set { SetProperty(ref documentId, value); } }
        private string documentId;

        public string HDocumentId { get { return hDocumentId; } set { SetProperty(ref hDocumentId, value); } }
        private string hDocumentId;

        public string CrewNetDocumentId { get { return crewNetDocumentId; } set { SetProperty(ref crewNetDocumentId, value); } }
        private string crewNetDocumentId;

        /// <summary>
        /// These two are plain auto-properties and raise no change notifications, unlike the fields
        /// above.
        /// </summary>
        public string SearchPhrase { get; set; }

        public bool ExactPhrase { get; set; }
        
        public IDocumentRecord Document
        {
            get
            {
                // The cache is filled only while it is empty, so assigning DocumentId alone leaves
                // an already loaded object in place.
                if (!string.IsNullOrEmpty(DocumentId) && document == null)
                {
                    document = DocumentService.GetDocument<Document>(DocumentId);
                }
                return document;
            }
            set
            {
                // Assigning null also clears DocumentId, so GetDocument moves on to the next id.
                SetProperty(ref document, value);
                DocumentId = document?.Id;
            }
        }
        private IDocumentRecord document;

        public ICrewNetDocumentRecord CrewNetDocument
        {
            get
            {
                if (!string.IsNullOrEmpty(CrewNetDocumentId) && crewNetDocument == null)
                {
                    crewNetDocument = DocumentService.GetDocument<CrewNetDocument>(CrewNetDocumentId);
                }
                return crewNetDocument;
            }
            set
            {
                SetProperty(ref crewNetDocument, value);
                CrewNetDocumentId = crewNetDocument?.Id;
            }
        }
        private ICrewNetDocumentRecord crewNetDocument;

        public IHDocumentRecord HDocument
        {
            get
            {
                if (!string.IsNullOrEmpty(HDocumentId) && hDocument == null)
                {
                    hDocument = DocumentService.GetDocument<HDocument>(HDocumentId);
                }
                return hDocument;
            }
            set
            {
                SetProperty(ref hDocument, value);
                HDocumentId = hDocument?.Id;
            }
        }
        private IHDocumentRecord hDocument;

        private IDocumentService DocumentService
        {
            get
            {
                if (documentService == null)
                {
                    // The resolved service is cast to the concrete DocumentService, so a different
                    // registered implementation throws InvalidCastException.
                    documentService = (DocumentService)Prism.PrismApplicationBase.Current.Container.Resolve(typeof(IDocumentService));
                }
                return documentService;
            }
        }

        private IDocumentService documentService;

        /// <summary>
        /// Example: DocumentId empty and CrewNetDocumentId set returns the CrewNet record even if
        /// HDocumentId is set too; with all three ids empty the result is null. The explicit casts
        /// throw if a loaded record does not implement IDocument.
        /// </summary>
        public Docunet.Model.Documents.IDocument GetDocument()
        {
            if (!string.IsNullOrEmpty(DocumentId))
            {
                return (Docunet.Model.Documents.IDocument)Document;
            }
            if (!string.IsNullOrEmpty(CrewNetDocumentId))
            {
                return (Docunet.Model.Documents.IDocument)CrewNetDocument;
            }
            if (!string.IsNullOrEmpty(HDocumentId))
            {
                return (Docunet.Model.Documents.IDocument)HDocument;
            }
            return null;
        }
        public override string ToString()
        {
            Docunet.Model.Documents.IDocument document = GetDocument();
            // Diagnostic text; the code is empty when no document resolves.
            return string.Format("code = {0} anchor = {1} filename = {2} Page pount = {3} page index = {4}", document?.Code ?? string.Empty, Anchor, Filename, PageCount, PageIndex);
        }

    }
}
