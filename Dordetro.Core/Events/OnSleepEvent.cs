/*
 * Prism pub/sub event without a payload, published through the event aggregator.
 */
using Prism.Events;

namespace Dordetro.Core.Events
{
    public class OnSleepEvent : PubSubEvent
    {
    }
}
