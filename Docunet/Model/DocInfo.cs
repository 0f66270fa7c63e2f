namespace Docunet.Model
{
    /// <summary>
    /// The document a page belongs to, as sent to the web viewer in SetupDisplayObject.
    /// </summary>
    public class DocInfo
    {
        public string Code { get; set; }

        public string RevisionId { get; set; }

        public string LastUpdated { get; set; }
    }
}
