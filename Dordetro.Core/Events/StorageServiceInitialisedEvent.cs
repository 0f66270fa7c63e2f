/*
 * Prism pub/sub event carrying no data, only the fact that it was published.
 */
using Prism.Events;

namespace Dordetro.Core.Events
{
    public class StorageServiceInitialisedEvent : PubSubEvent
    {
    }
}
