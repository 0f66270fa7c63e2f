/*
 * Loads a PDF thumbnail for a document as a Xamarin.Forms image, cancellable through an optional
 * token.
 */
using System.Threading;
using System.Threading.Tasks;
using Docunet.Model.Documents;
using Docunet.Model.Layout;
using Xamarin.Forms;

namespace Docunet.Services
{
    public interface IThumbnailService
    {
        Task<ImageSource> LoadThumbnail(IDocument document, PDFThumbnail thumbnail, CancellationToken token = default(CancellationToken));
    }
}
