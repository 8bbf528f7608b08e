// Stand-in for Caliburn.Micro: only the members this program calls (IoC, event aggregator).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Caliburn.Micro
{
    /// <summary>
    /// Service locator; the bootstrapper points GetInstance at its container.
    /// </summary>
    public static class IoC
    {
        public static Func<Type, string, object> GetInstance;

        public static T Get<T>(string key = null)
        {
            return (T) GetInstance(typeof (T), key);
        }
    }

    public interface IHandle
    {
    }

    public interface IHandle<TMessage> : IHandle
    {
        void Handle(TMessage message);
    }

    public interface IEventAggregator
    {
        void Subscribe(object subscriber);
        void Unsubscribe(object subscriber);
        void Publish(object message);
    }

    /// <summary>
    /// Delivers each published message to every subscriber's IHandle&lt;T&gt; whose T the message
    /// is assignable to, through PublicationThreadMarshaller.
    /// </summary>
    public class EventAggregator : IEventAggregator
    {
        /// <summary>
        /// Runs delivery inline on the publishing thread, whereas Caliburn.Micro's default marshals
        /// it to the UI thread.
        /// </summary>
        public static Action<System.Action> PublicationThreadMarshaller = action => action();

        /// <summary>
        /// Holds subscribers by strong reference until Unsubscribe; Caliburn.Micro holds them
        /// through weak references.
        /// </summary>
        private readonly List<object> _subscribers = new List<object>();

        public void Subscribe(object subscriber)
        {
            lock (_subscribers)
            {
                if (!_subscribers.Contains(subscriber)) _subscribers.Add(subscriber);
            }
        }

        public void Unsubscribe(object subscriber)
        {
            lock (_subscribers)
            {
                _subscribers.Remove(subscriber);
            }
        }

        public void Publish(object message)
        {
            object[] subscribers;
            lock (_subscribers)
            {
                subscribers = _subscribers.ToArray();
            }
            PublicationThreadMarshaller(() =>
            {
                foreach (object subscriber in subscribers)
                {
                    IEnumerable<Type> handlers = subscriber.GetType().GetInterfaces().Where(i =>
                        i.IsGenericType && i.GetGenericTypeDefinition() == typeof (IHandle<>) &&
                        i.GetGenericArguments()[0].IsInstanceOfType(message));
                    foreach (Type handler in handlers)
                    {
                        handler.GetMethod("Handle").Invoke(subscriber, new[] {message});
                    }
                }
            });
        }
    }
}
