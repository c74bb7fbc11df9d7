/*
 * Keeps a lock-guarded list of handlers for one event type and calls them in registration order
 * when an event is raised; the same delegate may be registered more than once.
 */
using System;
using System.Collections.Generic;
using GalrozaOne.Utility;

namespace GalrozaOne.Events.Global
{
    public class GlobalEvents<TEvent>
    {
        private readonly IList<Action<TEvent>> _eventHandlers = new List<Action<TEvent>>();
        private readonly object _lock = new object();

        public void Raise(TEvent e)
        {
            IList<Action<TEvent>> eventHandlers;
            lock (_lock)
            {
                // Raise copies the list under the lock and runs the handlers after releasing it,
                // so a handler can register or unregister without holding the lock.
                eventHandlers = new List<Action<TEvent>>(_eventHandlers);
            }
            eventHandlers.ForEach(h => h(e));
        }

        public void RegisterHandler(Action<TEvent> eventHandler)
        {
            lock (_lock)
            {
                _eventHandlers.Add(eventHandler);
            }
        }

        public void UnregisterHandler(Action<TEvent> eventHandler)
        {
            lock (_lock)
            {
                // Removes only the first equal delegate, so a handler registered twice stays
                // registered once.
                _eventHandlers.Remove(eventHandler);
            }
        }
    }
}
