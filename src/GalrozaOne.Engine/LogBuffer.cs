/*
 * In-memory log writer that keeps the newest 1000 entries under a lock on the queue and counts
 * every entry ever written. Snapshot copies the queue so callers can read it without holding the
 * lock. It also holds, for other code, a function that supplies the agent API and the last client
 * information set.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Runtime.InteropServices;
using GalrozaOne;
using GalrozaOne.Aspect;
using GalrozaOne.Backup;
using GalrozaOne.Log;

[LightDispose]
internal sealed class LogBuffer : ILog9Writer, IAutoDisposable
{
    private readonly Queue<Log9Entry> _buffer;
    /// <summary>
    /// Counts all entries written, including those dropped from the queue: after 1200 entries the
    /// queue holds entries 201 to 1200 and the sequence is 1200.
    /// </summary>
    private long _sequence;
    private Func<IAgentApi> _getAgentApi;
    private PrilanixClientInformation _clientInformation;

    public LogBuffer()
    {
        this._buffer = new Queue<Log9Entry>();
    }

    /// <summary>
    ///   <para>Gets the level that the current log interested in.</para>
    /// </summary>
    Log9Level ILog9Writer.MinimumLevel => default;


    public ImmutableArray<Log9Entry> Snapshot()
    {
        lock (_buffer)
        {
            Log9Entry[] entries = new Log9Entry[this._buffer.Count];
            int entryIndex = 0;

            foreach (Log9Entry logEntry in this._buffer)
                entries[entryIndex++] = logEntry;

            // The array is new and owned only here, so wrapping it without a copy leaves the
            // snapshot unchanged by later writes.
            return ImmutableCollectionsMarshal.AsImmutableArray(entries);
        }
    }

    public long GetSequence() => this._sequence;

    private void SetSequence(long sequence)
    {
        this._sequence = sequence;
    }

    void IAutoDisposable.LightDispose(bool disposing)
    {
    }

    void ILog9Writer.Flush()
    {
    }

    void ILog9Writer.Write(IEnumerable<Log9Entry> entries)
    {
        lock (this._buffer)
        {
            foreach (Log9Entry logEntry in entries)
            {
                this._buffer.Enqueue(logEntry);
                SetSequence(this.GetSequence() + 1L);
                // Trimming happens after each single enqueue, so the queue never exceeds 1000
                // entries between iterations, even for large batches.
                while (this._buffer.Count > 1000)
                    this._buffer.Dequeue();
            }
        }
    }

    public void SetAgentProvider(Func<IAgentApi> getAgentApi)
    {
        _getAgentApi = getAgentApi;
    }

    /// <summary>
    /// The agent, when one is running (null otherwise).
    /// </summary>
    public IAgentApi GetAgentApi() => _getAgentApi?.Invoke();

    /// <summary>
    /// The last client information the agent gave (null while it is still loading).
    /// </summary>
    public PrilanixClientInformation GetClientInformation() => _clientInformation;

    public void SetClientInformation(PrilanixClientInformation clientInformation)
    {
        _clientInformation = clientInformation;
    }
}
