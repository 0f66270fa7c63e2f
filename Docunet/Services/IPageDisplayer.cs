/*
 * Defines how document pages open in the viewer, either fresh, in the same document or with a
 * saved state restored, and how a chosen search hit is shown, optionally in a given tab. Each
 * display call yields a bool task for success, and separate calls show failure, timeout and
 * too-many-tabs messages.
 */
using System.Threading.Tasks;
using Docunet.Model.AppData.Layout;
using Docunet.Model.Documents;
using Docunet.Services.Extras;

namespace Docunet.Services
{
    public interface IPageDisplayer
    {
        Task<bool> DisplayPageAndRestoreStateAsync(IDocument document, string fileName, string anchor, string state, bool wantedAnchorNotFound = false);

        Task<bool> DisplayPageAsync(IDocument document, string fileName, string anchor, bool getPositionFromWebview = false, bool wantedAnchorNotFound = false);
        
        Task<bool> DisplayPageInSameDocumentAsync(IDocument document, string fileName, string anchor, bool getPositionFromWebview = false, bool wantedAnchorNotFound = false);

        Task<bool> SearchItemSelected(MarshalledSearchResult searchResult, Tab tab = null);

        Task DisplayPageFailMessage();

        Task DisplayPageTimeoutMessage();

        Task DisplayTooManyTabsMessage();

        void FireSearchFilterEvent();
    }
}
