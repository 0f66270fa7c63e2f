namespace Docunet.Services
{
    /// <summary>
    /// Raised when the document shown in the reader changes.
    /// </summary>
    public delegate void DocumentChanged(object sender, DocumentChangedArgs e);
}
