using System;

namespace Docunet.Model.DataInterfaces
{
    /// <summary>
    /// The stored fields of one install or delete in the update history.
    /// </summary>
    public interface IDocumentUpdateHistoryRecord
    {
        string Id { get; set; }
        string Code { get; set; }
        string UpdateReason { get; set; }
        string Owner { get; set; }
        string RevisionId { get; set; }
        string Action { get; set; }
        DateTimeOffset LastInstalled { get; set; }
        string TableTitle { get; set; }
        string TableDetail { get; set; }
    }
}
