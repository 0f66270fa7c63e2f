/*
 * Payload-free Prism pub/sub event; subscribers receive only the notification, no data.
 */
using Prism.Events;

namespace Dordetro.Core.Events
{
    public class OnResumeEvent : PubSubEvent
    {
    }
}
