/*
 * Declares the internal steps that bring a server document response onto the device. The file is
 * downloaded first, then a local record is added or updated, optionally with a checksum byte
 * array. Being internal, it is visible only inside this assembly.
 */
using System.Threading;
using System.Threading.Tasks;
using Docunet.Model.AppData.Documents;
using Docunet.Model.Documents;
using PCLStorage;

namespace Docunet.Services {

    internal interface IDocumentDownloaderService {
        Task<IFile> DownloadDocumentAsync(IDocumentResponse response, CancellationToken token = default(CancellationToken));
        IDocument AddOrUpdateDocument(IDocumentResponse response, byte[] checksum = null);
        IDocument AddDocument(IDocumentResponse response, byte[] checksum);
        HDocument AddDocument(Document document, IDocumentResponse response);
        HGroupDocumentResponse AddOrUpdateGroup(HGroupDocumentResponse group);

        IDocument UpdateDocument(IDocumentResponse response, byte[] checksum, IDocument document);
    }
}
