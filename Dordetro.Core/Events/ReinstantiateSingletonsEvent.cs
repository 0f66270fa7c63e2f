/*
 * A payload-free Prism event; subscribers get a bare notification when it is published.
 */
using Prism.Events;

namespace Dordetro.Core.Events
{
    public class ReinstantiateSingletonsEvent : PubSubEvent
    {
    }
}
