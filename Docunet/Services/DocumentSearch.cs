/*
 * Value type pairing a document search string with a path; both properties stay settable after
 * construction.
 */
namespace Docunet.Services
{
    public struct DocumentSearch
    {
        public DocumentSearch(string documentSearchString, string path)
        {
            DocumentSearchString = documentSearchString;
            Path = path;
        }

        public string DocumentSearchString { get; set; }
        public string Path { get; set; }
    }
}
