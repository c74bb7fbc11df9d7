/*
 * Log writer that forwards entries to a replaceable inner writer and keeps them when forwarding
 * fails, capped at the newest 1000 and retried on the next Write. Replacing the inner writer
 * disposes the previous one, and disposal clears it.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using GalrozaOne;
using GalrozaOne.Aspect;
using GalrozaOne.Log;
using GalrozaOne.Utility;

[LightDispose]
internal sealed class BufferedLogWriter : ILog9Writer, IAutoDisposable
{
    private readonly bool _throwException;
    private ILog9Writer _writer;
    private readonly object _lock = new object();
    private ImmutableArray<Log9Entry> _entries = ImmutableArray<Log9Entry>.Empty;

    public BufferedLogWriter(bool throwException)
    {
        this._throwException = throwException;
    }

    public bool HasInnerWriter() => !(null == this._writer);

    public Log9Level MinimumLevel => null == this._writer ? default : this._writer.MinimumLevel;

    void IAutoDisposable.LightDispose(bool disposing) => SetInnerWriter(null);

    public void SetInnerWriter(ILog9Writer writer)
    {
        ILog9Writer previousWriter = _writer;
        _writer = writer;
        if (null == previousWriter)
            return;
        previousWriter.SafeDispose();
    }

    private ILog9Writer GetWriter()
    {
        ILog9Writer writer = this._writer;
        // When no inner writer is set and _throwException is false, this returns null, so Write
        // sends nothing and still clears its buffer; with _throwException true, the exception is
        // caught in Write and the entries are kept.
        return null == writer && this._throwException ? throw new InvalidOperationException() : writer;
    }

    public void Write(IEnumerable<Log9Entry> entries)
    {
        lock (this._lock)
        {
            // Pending and new entries are joined and cut to the last 1000, so with 900 pending and
            // 300 new, the 200 oldest are lost.
            _entries = _entries.Concat(entries).TakeLast(1000).ToImmutableArray();
            try
            {
                GetWriter()?.Write(_entries);
                _entries = ImmutableArray<Log9Entry>.Empty;
            }
            catch
            {
            }
        }
    }

    public void Flush()
    {
        ILog9Writer writer = this._writer;
        if (null == writer)
            return;
        writer.Flush();
    }
}
