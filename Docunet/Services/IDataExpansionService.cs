/*
 * Declares how packed vff content and reference data are unpacked into storage folders. Callers
 * either pass an IDocument or pass the root and revision folders, paths and a revision id
 * themselves. Every method is asynchronous and takes an optional CancellationToken that defaults
 * to none.
 */
using System.Threading;
using System.Threading.Tasks;
using Docunet.Model.Documents;
using PCLStorage;

namespace Docunet.Services {

    /// <summary>
    /// Service to handle the expansion of vff files
    /// </summary>
    public interface IDataExpansionService {
        Task ExpandReferenceDataAsync(IDocument document, string fileName = null, CancellationToken token = default(CancellationToken));
        Task ExpandReferenceDataAsync(IFolder rootFolder, IFolder revisionFolder, string revisionId, string fileName, string contentPath, string manualPath, CancellationToken token = default(CancellationToken));
        
        /// <summary>
        /// The two vff methods differ only in letter case and in their inputs. One takes a sqlite
        /// file plus sqliteOnly and overwrite flags, the other takes an index row. Calls must match
        /// the spelling exactly.
        /// </summary>
        Task ExpandVffDataAsync(IFolder root, IFile vffFile, IFile sqliteFile, string revision, bool isBranding, bool sqliteOnly = false, bool overwrite = true, CancellationToken token = default(CancellationToken));
        Task ExpandVFFDataAsync(IFolder root, IFile vffFile, DordetroFileIndex row, string revisionId, bool isBranding, bool overwrite = true, CancellationToken token = default(CancellationToken));
    }
}
