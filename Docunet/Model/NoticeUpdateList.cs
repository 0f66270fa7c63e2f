using System.Collections.Generic;

namespace Docunet.Model
{
    /// <summary>
    /// The body of the CrewNet read-receipt request: {"notices":[...]}.
    /// </summary>
    public class NoticeUpdateList
    {
        public IList<NoticeUpdateParameters> notices { get; set; }
    }
}
