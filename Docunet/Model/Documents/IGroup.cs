namespace Docunet.Model.Documents
{
    /// <summary>
    /// A group node of the library tree, identified by the server's group id.
    /// </summary>
    public interface IGroup
    {
        long Id { get; }
        bool IsExpanded { get; set; }
    }
}
