using System;
using System.Collections.Generic;

namespace Docunet.Model.DataInterfaces
{
    /// <summary>
    /// The stored fields of a reader tab, its history and the id of its current position.
    /// </summary>
    public interface ITabRecord
    {
        string Id { get; set; }
        string SelectedFilter { get; set; }
        string Title { get; set; }
        string Owner { get; set; }
        DateTimeOffset LastActive { get; set; }
        int Order { get; set; }
        int SelectedLayer { get; set; }
        IList<ITabHistoryRecord> History { get; set; }
        string CurrentPositionId { get; set; }
    }
}
