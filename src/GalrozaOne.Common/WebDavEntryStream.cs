/*
 * Entry stream whose content lives in a temporary buffer; the base constructor gets null instead
 * of an inner stream.
 */
using System;
using System.IO;
using GalrozaOne.IO;
using GalrozaOne.IO.FS9;
using GalrozaOne.Utility;

/// <summary>
/// Entry stream buffered in a temporary stream
/// </summary>
internal class WebDavEntryStream : EntryStream
{
    private Stream _innerStream;
    private readonly Stream _buffer = new TemporaryStream(UnitsUtility.MiB(1), "webDAV");

    public WebDavEntryStream(EntryPath path, DateTime date, EntryForkID forkId, string name = null, Type entryType = null)
        : base(null, path, date, forkId, name, entryType)
    {
    }

    public Stream GetBuffer() => _buffer;

    /// <summary>
    /// The first access wraps the buffer through StreamRetainer.Retain and caches that wrapper for
    /// later reads.
    /// </summary>
    protected override Stream InnerStream => _innerStream ??= StreamRetainer.Retain(GetBuffer());
}
