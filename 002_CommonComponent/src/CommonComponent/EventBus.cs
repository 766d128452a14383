using System;
using System.Collections.Generic;

namespace CommonComponent
{
    /// <summary>
    /// Synchronous publish/subscribe by event type: TriggerEvent calls every listener of that type
    /// at once, in the order they started listening.
    /// </summary>
    public static class EventBus
    {
        private static readonly Dictionary<Type, Delegate> listeners = new Dictionary<Type, Delegate>();

        public static void StartListeningEvent<T>(Action<T> listener)
        {
            listeners.TryGetValue(typeof(T), out Delegate current);
            listeners[typeof(T)] = Delegate.Combine(current, listener);
        }

        public static void StopListeningEvent<T>(Action<T> listener)
        {
            if (listeners.TryGetValue(typeof(T), out Delegate current))
            {
                listeners[typeof(T)] = Delegate.Remove(current, listener);
            }
        }

        public static void TriggerEvent<T>(T eventData)
        {
            if (listeners.TryGetValue(typeof(T), out Delegate current) && current != null)
            {
                ((Action<T>)current)(eventData);
            }
        }
    }
}
