/*
 * Records where to show a document: the anchor and file name copied from a table-of-contents
 * section, plus a flag for an anchor that was not found.
 */
using Docunet.Model.Documents;

namespace Docunet.Services
{
    public class DocumentLocation
    {
        public DocumentLocation()
        {
        }

        public DocumentLocation(TableContentSection section, bool anchorNotFound = false)
        {
            // A null section leaves Anchor and FileName null but still stores the flag.
            if (section != null)
            {
                Anchor = section.Anchor;
                FileName = section.FileName;
            }
            AnchorNotFound = anchorNotFound;
        }

        public string Anchor { get; set; }
        public string FileName { get; set; }
        public bool AnchorNotFound { get; set; }
    }
}
