/*
 * Invokes event delegates only when handlers exist, and updates a delegate field with a
 * compare-and-swap retry loop in Add and Remove.
 */
using System;
using System.Threading;

namespace GalrozaOne.Events
{
    public static class EventUtility
    {
        /// <summary>
        /// The parameter already holds a copy of the caller's delegate, so the null check and the
        /// call see the same handler list.
        /// </summary>
        public static void Raise(this EventHandler @event, object sender)
        {
            var eventArgs = @event;
            if (eventArgs == null)
                return;
            @event(sender, EventArgs.Empty);
        }

        /// <summary>
        /// Returns the same args object whether or not handlers ran, so callers can read values
        /// that handlers set on it.
        /// </summary>
        public static TEventArgs Raise<TEventArgs>(this EventHandler<TEventArgs> @event, object sender, TEventArgs eventArgs) where TEventArgs : EventArgs
        {
            var arg = @event;
            if (arg == null)
                return eventArgs;
            @event(sender, eventArgs);
            return eventArgs;
        }

        public static void Raise(this UnhandledExceptionEventHandler @event, object sender, UnhandledExceptionEventArgs eventArgs)
        {
            var exceptionEventArgs = @event;
            if (exceptionEventArgs == null)
                return;
            @event(sender, eventArgs);
        }

        /// <summary>
        /// Adds a handler to an event field, safe against concurrent adds and removes.
        /// </summary>
        public static void Add<TDelegate>(ref TDelegate? field, TDelegate? handler) where TDelegate : Delegate
        {
            TDelegate? current, updated;
            do
            {
                // If another thread changed the field between this read and the exchange,
                // CompareExchange returns the newer value and the loop rebuilds from it; a null
                // handler leaves the list unchanged.
                current = field;
                updated = (TDelegate?)Delegate.Combine(current, handler);
            } while (Interlocked.CompareExchange(ref field, updated, current) != current);
        }

        /// <summary>
        /// Removes a handler from an event field, safe against concurrent adds and removes.
        /// </summary>
        public static void Remove<TDelegate>(ref TDelegate? field, TDelegate? handler) where TDelegate : Delegate
        {
            TDelegate? current, updated;
            do
            {
                // Delegate.Remove drops the last matching occurrence; removing the only handler
                // leaves the field null, and removing an absent handler leaves it unchanged.
                current = field;
                updated = (TDelegate?)Delegate.Remove(current, handler);
            } while (Interlocked.CompareExchange(ref field, updated, current) != current);
        }
    }
}
