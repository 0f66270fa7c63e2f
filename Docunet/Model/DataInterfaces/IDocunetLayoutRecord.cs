namespace Docunet.Model.DataInterfaces
{
    /// <summary>
    /// The stored layout of one owner: the serialised DocunetConfiguration.
    /// </summary>
    public interface IDocunetLayoutRecord
    {
        string Id { get; set; }
        string Owner { get; set; }
        string ConfigJson { get; set; }
    }
}
