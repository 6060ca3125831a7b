/*
 * Keeps callbacks per enum event id and calls each one with the posted data, in registration
 * order. Posting an id that has no listeners does nothing.
 */
using System;
using System.Collections.Generic;

namespace ArenaMode
{
    public class EventDispatcher
    {
        private readonly Dictionary<Enum, List<Action<object>>> listeners = new Dictionary<Enum, List<Action<object>>>();

        public void RegisterListener(Enum eventId, Action<object> callback)
        {
            // A callback registered twice is called twice.
            if (!listeners.TryGetValue(eventId, out var list)) listeners[eventId] = list = new List<Action<object>>();
            list.Add(callback);
        }

        public void RemoveListener(Enum eventId, Action<object> callback)
        {
            if (listeners.TryGetValue(eventId, out var list)) list.Remove(callback);
        }

        public void PostEvent(Enum eventId, object data = null)
        {
            if (!listeners.TryGetValue(eventId, out var list)) return;
            // Iterates a copy, so callbacks can add or remove listeners during a post.
            foreach (var callback in list.ToArray()) callback(data);
        }
    }
}
