// Stand-in for the Prism.Core package (Prism 7.2): the event aggregator. Delivery is synchronous, on the
// publisher's thread, in subscription order; subscribers are held strongly.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Prism.Events
{
    public class SubscriptionToken
    {
    }

    public abstract class EventBase
    {
        private readonly List<KeyValuePair<SubscriptionToken, Delegate>> subscriptions = new List<KeyValuePair<SubscriptionToken, Delegate>>();

        public void Unsubscribe(SubscriptionToken token)
        {
            lock (subscriptions)
            {
                subscriptions.RemoveAll(s => s.Key == token);
            }
        }

        protected SubscriptionToken InternalSubscribe(Delegate action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }
            var token = new SubscriptionToken();
            lock (subscriptions)
            {
                subscriptions.Add(new KeyValuePair<SubscriptionToken, Delegate>(token, action));
            }
            return token;
        }

        protected void InternalUnsubscribe(Delegate action)
        {
            lock (subscriptions)
            {
                var index = subscriptions.FindIndex(s => Equals(s.Value, action));
                if (index >= 0)
                {
                    subscriptions.RemoveAt(index);
                }
            }
        }

        // A copy is walked, so a handler may subscribe or unsubscribe while the event is published.
        protected Delegate[] CurrentSubscribers()
        {
            lock (subscriptions)
            {
                return subscriptions.Select(s => s.Value).ToArray();
            }
        }
    }

    public class PubSubEvent : EventBase
    {
        public SubscriptionToken Subscribe(Action action)
        {
            return InternalSubscribe(action);
        }

        public void Unsubscribe(Action subscriber)
        {
            InternalUnsubscribe(subscriber);
        }

        public void Publish()
        {
            foreach (Action action in CurrentSubscribers())
            {
                action();
            }
        }
    }

    public class PubSubEvent<TPayload> : EventBase
    {
        /// <summary>
        /// This is the only Subscribe overload: Prism's overloads that take a ThreadOption, a
        /// keep-alive flag or a filter predicate are absent, so every subscriber receives every
        /// payload.
        /// </summary>
        public SubscriptionToken Subscribe(Action<TPayload> action)
        {
            return InternalSubscribe(action);
        }

        public void Unsubscribe(Action<TPayload> subscriber)
        {
            InternalUnsubscribe(subscriber);
        }

        public void Publish(TPayload payload)
        {
            foreach (Action<TPayload> action in CurrentSubscribers())
            {
                action(payload);
            }
        }
    }

    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> events = new Dictionary<Type, EventBase>();

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (events)
            {
                if (!events.TryGetValue(typeof(TEventType), out var existing))
                {
                    existing = new TEventType();
                    events[typeof(TEventType)] = existing;
                }
                return (TEventType)existing;
            }
        }
    }
}
