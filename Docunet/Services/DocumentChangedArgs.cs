/*
 * Event data carrying the document that changed; the document is supplied to the constructor.
 */
using Docunet.Model.Documents;
using System;

namespace Docunet.Services
{
    public class DocumentChangedArgs : EventArgs
    {
        public DocumentChangedArgs(IDocument document)
        {
            this.Document = document;
        }

        public IDocument Document { get; private set; }
    }
}
