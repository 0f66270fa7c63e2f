namespace Docunet.Model.DataInterfaces
{
    /// <summary>
    /// The stored fields of a response group: the server's group id and JSON, and its parent group.
    /// </summary>
    public interface IHGroupDocumentResponseRecord
    {
        string Id { get; set; }
        string Owner { get; set; }
        IHGroupDocumentResponseRecord Parent { get; set; }
        long id { get; set; }
        string JSON { get; set; }
    }
}
