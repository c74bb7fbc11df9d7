/*
 * Attaches a handler to Log9.Writing on creation and detaches that same handler on Dispose, so it
 * can be used in a using block.
 */
using System;

namespace GalrozaOne.Log;

public class Log9HandlerScope : IDisposable
{
    private readonly EventHandler<Log9EventArgs> _handler;

    private Log9HandlerScope(EventHandler<Log9EventArgs> handler)
    {
        Log9.Writing += handler;
        _handler = handler;
    }

    public static Log9HandlerScope Create(EventHandler<Log9EventArgs> e) => new(e);

    /// <summary>
    /// Replaces each written entry with the result of the transform.
    /// </summary>
    public static Log9HandlerScope Create(Func<Log9Entry, Log9Entry> transform) => Create((_, e) => e.Entry = transform(e.Entry));

    public void Dispose()
    {
        Log9.Writing -= _handler;
    }
}
