using System.Collections.Generic;

namespace Docunet.Model.Documents
{
    /// <summary>
    /// An item of the library tree: it knows its group and its sort keys from the root down.
    /// </summary>
    public interface IHGroupItem
    {
        IGroup Parent { get; set; }
        List<long> SortKeyList { get; }
    }
}
