/*
 * Holds a storage file handle in a settable property, set first by the constructor.
 */
using PCLStorage;

namespace Dordetro.Core.Utilities.VFF.Extras
{
    public class DordetroFile
    {
        public IFile StoredFile { get; set; }
        public DordetroFile(IFile file)
        {
            StoredFile = file;
        }
    }
}
