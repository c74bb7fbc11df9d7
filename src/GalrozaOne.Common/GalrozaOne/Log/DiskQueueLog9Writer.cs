/*
 * Entries given to Enqueue become literal strings and are pushed, one string array per batch, onto
 * a file-backed queue, so they stay stored until PullQueue drains them. PullQueue pulls every
 * stored batch and parses each literal back into an entry, and LightDispose disposes the base
 * writer before the queue.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GalrozaOne.Collections;
using GalrozaOne.IO.FS9;

namespace GalrozaOne.Log;

/// <summary>
/// Buffers entries on disk (as literals, in a <see cref="PersistentFileQueue9"/>) until the base class pulls them for sending in slices.
/// </summary>
public class DiskQueueLog9Writer(IFileSystem9 fileSystem, ILog9Writer writer, EntryPath? subDirectory = null, int sendSliceSize = 100000)
    : QueueLog9Writer(writer, sendSliceSize)
{
    /// <summary>
    /// The queue holds items of type string[]; they are stored in the given subdirectory when one
    /// is given.
    /// </summary>
    private readonly PersistentFileQueue9 _queue = new("Log9Queue", typeof(string[]), null, fileSystem, null, subDirectory);

    protected override void Enqueue(IEnumerable<Log9Entry> entries)
    {
        var literals = entries.Select(e => e.ToLiteralParameter()).ToArray();
        // An empty batch is not pushed, so every stored item has at least one literal.
        if (literals.Length > 0)
            _queue.Push(literals);
    }

    protected override IReadOnlyCollection<Log9Entry> PullQueue()
    {
        var entries = new List<Log9Entry>();
        // The loop runs until TryPull returns false, and a pulled item that is not a string[] is
        // skipped.
        while (_queue.TryPull(out var literals, null, true))
            if (literals is string[] items)
                entries.AddRange(items.Select(Log9Entry.FromLiteral));
        return new ReadOnlyCollection<Log9Entry>(entries);
    }

    /// <inheritdoc />
    public override void LightDispose(bool disposing)
    {
        base.LightDispose(disposing);
        _queue.Dispose();
    }
}
