using System;

namespace GalrozaOne.Events
{
    public static class EventUtility
    {
        /// <summary>
        /// A null delegate means there are no subscribers, so nothing is invoked.
        /// </summary>
        public static void Raise(this EventHandler @event, object sender)
        {
            var eventArgs = @event;
            if (eventArgs == null)
                return;
            @event(sender, EventArgs.Empty);
        }

        /// <summary>
        /// Returns the same args object so the caller can read any values the handlers set on it.
        /// </summary>
        public static TEventArgs Raise<TEventArgs>(this EventHandler<TEventArgs> @event, object sender, TEventArgs eventArgs) where TEventArgs : EventArgs
        {
            var arg = @event;
            if (arg == null)
                return eventArgs;
            @event(sender, eventArgs);
            return eventArgs;
        }

        /// <summary>
        /// Does nothing when there are no subscribers.
        /// </summary>
        public static void Raise(this UnhandledExceptionEventHandler @event, object sender, UnhandledExceptionEventArgs eventArgs)
        {
            var exceptionEventArgs = @event;
            if (exceptionEventArgs == null)
                return;
            @event(sender, eventArgs);
        }
    }
}
