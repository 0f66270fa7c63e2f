/*
 * Declares navigation events; ActivateTabEvent is obsolete with error set, so any reference to it
 * fails to compile.
 */
using Docunet.Behaviours;
using Prism.Events;

namespace Docunet.Events.Navigation
{
    [System.Obsolete("Use Position Service", true)]
    public class ActivateTabEvent : PubSubEvent<bool> { }
    public class DisableAddProfileEvent: PubSubEvent<bool> { }
    public class NavigateToAuthEvent : PubSubEvent { }
    public class SwitchProfileEvent : PubSubEvent { }
    public class TabbedPageChangedEvent : PubSubEvent<IActiveAware> { }
}
