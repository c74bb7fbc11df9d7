/*
 * Ties a handler's registration to an object's lifetime: the constructor registers the delegate
 * and Dispose unregisters that same delegate.
 */
using System;

namespace GalrozaOne.Events.Global
{
    public class HandlerScope<TEvent> : IDisposable
    {
        private readonly GlobalEvents<TEvent> _globalEvents;
        private readonly Action<TEvent> _handler;

        public HandlerScope(GlobalEvents<TEvent> globalEvents, Action<TEvent> handler)
        {
            _globalEvents = globalEvents;
            _handler = handler;
            // Registration happens during construction, so the handler receives every event raised
            // until Dispose.
            _globalEvents.RegisterHandler(_handler);
        }

        public void Dispose()
        {
            _globalEvents.UnregisterHandler(_handler);
        }
    }
}
