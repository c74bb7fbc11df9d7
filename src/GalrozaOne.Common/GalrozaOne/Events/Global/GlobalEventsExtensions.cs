/*
 * Subscribes a handler to a GlobalEvents instance and returns a scope whose disposal unsubscribes
 * it.
 */
using System;

namespace GalrozaOne.Events.Global
{
    public static class GlobalEventsExtensions
    {
        public static IDisposable Handler<TEvent>(this GlobalEvents<TEvent> globalEvents, Action<TEvent> eventHandler) =>
            new HandlerScope<TEvent>(globalEvents, eventHandler);
    }
}
