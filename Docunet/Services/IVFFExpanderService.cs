/*
 * Expands a VFF file into a folder and an SQLite file for a revision; sqliteOnly defaults to
 * false, overwrite to true.
 */
using System.Threading;
using System.Threading.Tasks;
using PCLStorage;
using Dordetro.Core;

namespace Docunet.Services
{
    public interface IVFFExpanderService
    {
        Task ExpandVffDataAsync(IFolder root, IFile vffFile, IFile sqliteFile, string revision,
                                bool isBranding, bool sqliteOnly = false,
                                bool overwrite = true, CancellationToken token = default(CancellationToken));
    }
}
