/*
 * Gives a fiber an Exit event that works even when a handler subscribes late. A handler added
 * after the fiber has exited runs at once on the subscribing thread. MarkExited sets HasExited and
 * raises the stored handlers under the same lock the accessors use. So each handler either is
 * stored before the raise or sees HasExited and runs itself, and none is missed.
 */
using System;
using System.Threading;
using GalrozaOne.Events;
using GalrozaOne.Threading;

internal abstract class NotifyingFiber : Fiber
{
    private EventHandler exitHandlers;

    private readonly object syncRoot = new object();

    protected NotifyingFiber()
    {
    }

    /// <summary>
    /// Compare-and-swap loop: it retries until no other writer has replaced the delegate between
    /// the read and the swap.
    /// </summary>
    private void AddExitHandler(EventHandler handler)
    {
        EventHandler previous;
        EventHandler current = exitHandlers;
        do
        {
            previous = current;
            EventHandler updated = (EventHandler)Delegate.Combine(previous, handler);
            current = Interlocked.CompareExchange(ref exitHandlers, updated, previous);
        }
        while (current != previous);
    }

    private void RemoveExitHandler(EventHandler handler)
    {
        EventHandler previous;
        EventHandler current = exitHandlers;
        do
        {
            previous = current;
            EventHandler updated = (EventHandler)Delegate.Remove(previous, handler);
            current = Interlocked.CompareExchange(ref exitHandlers, updated, previous);
        }
        while (current != previous);
    }

    public override event EventHandler? Exit
    {
		add
		{
			lock (syncRoot)
			{
				if (HasExited)
				{
					value(this, EventArgs.Empty);
					return;
				}
				AddExitHandler(value);
			}
		}
		remove
		{
			lock (syncRoot)
			{
				// Once exited, removal is ignored.
				if (HasExited)
				{
					return;
				}
				RemoveExitHandler(value);
			}
		}
	}

	internal void MarkExited()
    {
		lock (syncRoot)
		{
			HasExited = true;
			EventUtility.Raise(exitHandlers, this);
		}
	}
}
