namespace Docunet.Model.DataInterfaces
{
    /// <summary>
    /// The stored fields of a hierarchical document response: the server's JSON and its group.
    /// </summary>
    public interface IHDocumentResponseRecord
    {
        string Id { get; set; }
        string JSON { get; set; }
        string Owner { get; set; }
        IHGroupDocumentResponseRecord Parent { get; set; }
    }
}
