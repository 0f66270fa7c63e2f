using System.Collections.Generic;

namespace Docunet.Model
{
    /// <summary>
    /// The CrewNet server's answer to the read receipts: {"status":[...]}.
    /// </summary>
    public class NoticeStatusList
    {
        public IList<NoticeStatus> status { get; set; }
    }
}
