/*
 * Buffers log entries in an in-memory list for the base queue writer; appends and drains share one
 * lock.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GalrozaOne.Utility;

namespace GalrozaOne.Log;

public class MemoryQueueLog9Writer(ILog9Writer writer, int sendSliceSize = 100000) : QueueLog9Writer(writer, sendSliceSize)
{
    private readonly IList<Log9Entry> _queue = new List<Log9Entry>();

    protected override void Enqueue(IEnumerable<Log9Entry> entries)
    {
        var queue = _queue;
        lock (queue)
        {
            entries.ForEach(_queue.Add);
        }
    }

    protected override IReadOnlyCollection<Log9Entry> PullQueue()
    {
        var queue = _queue;
        lock (queue)
        {
            // Copying before Clear, both inside the lock, keeps entries added concurrently from
            // being lost or returned twice.
            var copy = new ReadOnlyCollection<Log9Entry>(_queue.ToList());
            _queue.Clear();
            return copy;
        }
    }
}
