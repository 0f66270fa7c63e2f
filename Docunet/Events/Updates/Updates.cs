/*
 * Declares update and download events; DocumentDeleteEvent's payload is a named tuple, so
 * subscribers read its Code and Group fields directly.
 */
using Docunet.Behaviours;
using Docunet.Constants;
using Docunet.Model.AppData.Documents;
using Docunet.Model.Documents;
using Prism.Events;

namespace Docunet.Events.Updates
{
    public class CheckForUpdatesEvent : PubSubEvent { }
    public class DisplayMandatoryReadAndSignEvent : PubSubEvent { }
    public class DocumentDeleteEvent: PubSubEvent<(string Code, string Group)> { }
    public class GroupRemovedEvent : PubSubEvent<HGroupDocumentResponse> { }
    public class PerformDownloadsFinallyEvent : PubSubEvent<bool> { }
    public class RecreateInstallTreeViewEvent : PubSubEvent { }
    public class RecreateUpdateTreeViewEvent : PubSubEvent { }
}
