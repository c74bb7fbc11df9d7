/*
 * Stores the child list of each catalog path as one record in a Sparrow key-value store, keyed by
 * a hash of the path's parts. SetChildren writes the children with EntryCatalogChild.Write,
 * LZ4-compresses them when compression is on and stores the bytes. GetChildren reverses those
 * steps, and Remove deletes a record or, for a null path, the database file itself. Every store
 * access goes through WithDbm, which uses either one store opened in the constructor and kept
 * until Dispose or a store opened and disposed per call. Each store that is opened gets a handler
 * that decides when it should defragment.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Hashing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using GalrozaOne.Dbm;
using GalrozaOne.Dbm.Sparrow;
using GalrozaOne.Events;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Catalog;
using GalrozaOne.Reflection;
using GalrozaOne.Utility;
using JetBrains.Annotations;
using K4os.Compression.LZ4.Streams;

/// <summary>
/// This class only works on path (it does not use sub-entry names)
/// It uses a DBM with one record per path
/// </summary>
sealed partial class DbmEntryCatalog : IBatchRawEntryCatalog
{
    /// <summary>
    /// Set only when useSharedDbm is true; when null, WithDbm opens a fresh store for every
    /// operation.
    /// </summary>
    private readonly IDbm? _sharedDbm;
    /// <summary>
    /// Must match the setting used when the records were written, because GetChildren decodes LZ4
    /// only when this is true.
    /// </summary>
    private readonly bool _useCompression;
    /// <summary>
    /// Entry count below which the defragment handler declines, except for end-of-catalog
    /// operations.
    /// </summary>
    private readonly int _defragmentMinEntries;
    private readonly IFileSystem9 _fileSystem;

    private readonly EntryPath _databasePath;
    private readonly WeakEvent<DbmDefragmentEventArgs> _defragment = new();

    public DbmEntryCatalog(EntryPath databasePath, bool useCompression = true, bool useSharedDbm = false, int defragmentMinEntries = 10, IFileSystem9? fileSystem = null)
    {
        _useCompression = useCompression;
        _defragmentMinEntries = defragmentMinEntries;
        _fileSystem = fileSystem ?? UnifiedFileSystem9.Local;
        _databasePath = databasePath;
        _sharedDbm = useSharedDbm ? CreateSparrowDbm() : null;
    }

    public WeakEvent<DbmDefragmentEventArgs> Defragment => _defragment;

    private IDbm CreateSparrowDbm()
    {
        var sparrowDbm = DefragmentSparrowDbm.OpenShared(_databasePath.ToString(), _databasePath, 8, 5, _fileSystem);
        sparrowDbm.IfService<IDefragmentDbm>(dbm => dbm.Defragment += (_, args) =>
        {
            // Starts as no. An end-of-catalog operation always defragments; otherwise the store
            // needs at least _defragmentMinEntries entries and more than half of its entries or
            // its length overwritten, or over 1 GiB overwritten. Example: 20 entries with 12
            // overwritten gives 0.6, so it defragments.
            args.Defragment = false;
            if (args.CatalogOperation == SeekOrigin.End)
            {
                args.Defragment = true;
                return;
            }
            if (args.TotalEntries < _defragmentMinEntries)
                return;

            // overwritten entries rate
            var entriesRate = (double)args.OverwrittenEntries / args.TotalEntries;

            // Max with 1.0 avoids dividing by zero when the total length is zero.
            var lengthRate = args.OverwrittenLength / Math.Max(args.TotalLength, 1.0);

            if (entriesRate > 0.5 || lengthRate > 0.5 || args.OverwrittenLength > UnitsUtility.GiB(1))
                args.Defragment = true;
        });
        return sparrowDbm;
    }

    void IDisposable.Dispose()
    {
        _sharedDbm?.Dispose();
    }

    /// <summary>
    /// Writes each part as UTF-8 followed by two zero bytes, so ["a","b"] and ["ab"] give different
    /// input, then hashes the result with XxHash3 to a fixed 8-byte key.
    /// </summary>
    private static byte[] GetKey(EntryPath entryPath)
    {
        using var keyStream = new MemoryStream();
        foreach (var part in entryPath.Parts)
        {
            var partBytes = Encoding.UTF8.GetBytes(part);
            keyStream.Write(partBytes, 0, partBytes.Length);
            keyStream.WriteByte(0);
            keyStream.WriteByte(0);
        }
        return XxHash3.Hash(keyStream.ToArray());
    }

    /// <summary>
    /// Gets the children.
    /// </summary>
    /// <param name="data">The serialized children.</param>
    /// <returns></returns>
    private ImmutableArray<EntryCatalogChild> GetChildren(ReadOnlyMemory<byte> data)
    {
        // The array is fully read before the streams are disposed; AsImmutableArray wraps that
        // array without copying it.
        using var stream = new MemoryStream(data.ToArray());
        if (!_useCompression)
            return ImmutableCollectionsMarshal.AsImmutableArray(GetChildren(stream).ToArray());
        using var decoderStream = LZ4Stream.Decode(stream);
        return ImmutableCollectionsMarshal.AsImmutableArray(GetChildren(decoderStream).ToArray());
    }

    /// <summary>
    /// Gets the children.
    /// </summary>
    /// <param name="inputStream">The input stream.</param>
    /// <returns></returns>
    [SuppressMessage("ReSharper", "FunctionNeverReturns")]
    [SuppressMessage("ReSharper", "AssignNullToNotNullAttribute")]
    private static IEnumerable<EntryCatalogChild> GetChildren(Stream inputStream)
    {
        // Reads records until EntryCatalogChild.Read returns null, which marks the end of the
        // stream.
        while (true)
        {
            var entryCatalogChild = EntryCatalogChild.Read(inputStream);
            if (entryCatalogChild == null)
                yield break;
            yield return entryCatalogChild;
        }
        // ReSharper disable once IteratorNeverReturns
    }

    IEnumerable<EntryCatalogChild> IRawEntryCatalog.GetChildren(EntryPath entryPath)
    {
        var key = GetKey(entryPath);
        // Returns null rather than an empty sequence when the path has no record; decoding is
        // eager, so it finishes before a per-call store is disposed.
        return WithDbm(dbm => dbm.TryGet(key, out var data) ? GetChildren(data) : (IEnumerable<EntryCatalogChild>?)null);
    }

    void IBatchRawEntryCatalog.SetChildren(EntryPath entryPath, IEnumerable<EntryCatalogChild> entryCatalogChildren)
    {
        var key = GetKey(entryPath);
        using var valueStream = new MemoryStream();

        // The encoder is disposed at the end of this block, which finishes the LZ4 output before
        // ToArray reads the buffer.
        if (_useCompression)
        {
            using var encodeStream = LZ4Stream.Encode(valueStream);
            Encode(encodeStream, entryCatalogChildren);
        }
        else
            Encode(valueStream, entryCatalogChildren);

        WithDbm(dbm =>
        {
            dbm.Set(key, valueStream.ToArray());
        });
    }

    private static void Encode(Stream encodeStream, IEnumerable<EntryCatalogChild> entryCatalogChildren)
    {
        foreach (var entryCatalogChild in entryCatalogChildren)
            entryCatalogChild.Write(encodeStream);
    }

    void IBatchRawEntryCatalog.Remove(EntryPath entryPath)
    {
        // A null path removes the whole database file instead of one record.
        if (entryPath == null)
        {
            if (_databasePath != null)
                _fileSystem.TryRemove(_databasePath, EntryAccess.Write);
            return;
        }
        var key = GetKey(entryPath);

        WithDbm(dbm =>
        {
            dbm.Delete(key);
        });
    }

    private void WithDbm([InstantHandle] Action<IDbm> action)
        => WithDbm<object?>(dbm =>
        {
            action(dbm);
            return null;
        });

    private TResult WithDbm<TResult>([InstantHandle] Func<IDbm, TResult> action)
    {
        if (_sharedDbm != null)
            return action(_sharedDbm);
        // Each call opens the store, attaches the defragment handler and disposes the store
        // afterwards.
        using (var dbm = CreateSparrowDbm())
            return action(dbm);
    }
}
