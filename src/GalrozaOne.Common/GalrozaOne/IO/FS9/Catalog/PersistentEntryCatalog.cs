using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using GalrozaOne.Cache;
using GalrozaOne.IO.FS9.Exceptions;
using GalrozaOne.Log;
using GalrozaOne.Serialization;

namespace GalrozaOne.IO.FS9.Catalog;

/// <summary>
/// An entry catalog kept on disk: each directory listing is one file (the entries serialized as JSON
/// data contracts) in <c>cacheDirectory/catalogID</c>, with the listings in use held in memory for the
/// given lifetime. A listing that can't be read is dropped and reported as a corruption.
/// </summary>
/// <typeparam name="TEntry">Entry type (a data contract)</typeparam>
public class PersistentEntryCatalog<TEntry> : IEntryCatalog<TEntry> where TEntry : class, IEntryCatalogEntry
{
    private readonly EntryPath _directory;
    private readonly IFileSystem9 _fileSystem;
    private readonly Action? _onCorrupted;
    private readonly MemoryCache<EntryPath, Dictionary<string, TEntry>> _memory;
    private readonly Dictionary<string, object> _session = new();
    private readonly object _lock = new();
    private readonly Serializer _serializer = Serializer.CreateGalrozaOneJsonDataContractSerializer(JsonFormatterOptions.NoSpace,
        DataContractSerializationMapperOptions.EmbedTypesInMetadataWhenNeeded | DataContractSerializationMapperOptions.AllowNoDataContractObjects
        | DataContractSerializationMapperOptions.AllowMixJsonXmlCase | DataContractSerializationMapperOptions.BytesAsBase64String);

    /// <param name="cacheDirectory">The directory holding the catalogs.</param>
    /// <param name="catalogID">The name of this catalog.</param>
    /// <param name="lifetime">How long (and how many) listings stay in memory.</param>
    /// <param name="fileSystem">The file system of <paramref name="cacheDirectory"/> (the local one by default).</param>
    /// <param name="session">Values shared by the loading events of this catalog (a new set by default).</param>
    /// <param name="onCorrupted">Called when a stored listing can't be read.</param>
    public PersistentEntryCatalog(EntryPath cacheDirectory, string catalogID, CacheLifetime? lifetime = null, IFileSystem9? fileSystem = null,
        IDictionary<string, object>? session = null, Action? onCorrupted = null)
    {
        _fileSystem = fileSystem ?? UnifiedFileSystem9.Local;
        _directory = cacheDirectory / catalogID;
        _onCorrupted = onCorrupted;
        if (session != null)
            _session = new Dictionary<string, object>(session);
        _memory = new MemoryCache<EntryPath, Dictionary<string, TEntry>>(lifetime?.Expiration, lifetime?.SlidingExpiration ?? false, lifetime?.Capacity ?? 0);
    }

    /// <summary>
    /// Raised when a listing is read from disk; a handler may mark it not <see cref="PersistentEntryCatalogGetChildrenEventArgs{TEntry}.Valid"/>,
    /// and the listing is then given as unknown.
    /// </summary>
    public event EventHandler<PersistentEntryCatalogGetChildrenEventArgs<TEntry>>? Loading;

    public bool HasCache => true;

    public IReadOnlyDictionary<string, TEntry>? GetChildren(EntryPath directoryPath, EntryCatalogStrategy strategy = EntryCatalogStrategy.Default,
        EntryCatalogPostLoad<TEntry>? postLoad = null)
    {
        lock (_lock)
        {
            if (_memory.TryGet(directoryPath, out var cached))
                return cached;
            var stored = Read(directoryPath);
            if (stored == null)
                return null;
            var entries = stored.Select(e => postLoad == null ? e : postLoad(directoryPath, e))
                .ToDictionary(e => e.Path?.Name ?? GetName(e));
            var args = new PersistentEntryCatalogGetChildrenEventArgs<TEntry>(directoryPath, new Dictionary<string, object>(), _session, entries);
            Loading?.Invoke(this, args);
            if (!args.Valid)
                return null;
            if (strategy != EntryCatalogStrategy.SingleUse)
                _memory.Set(directoryPath, entries);
            return entries;
        }
    }

    public void Set(EntryPath directoryPath, IEnumerable<TEntry> directoryContent, EntryCatalogStrategy strategy = EntryCatalogStrategy.Default)
    {
        lock (_lock)
        {
            var entries = directoryContent.ToDictionary(e => e.Path.Name);
            Write(directoryPath, entries.Values);
            if (strategy != EntryCatalogStrategy.SingleUse)
                _memory.Set(directoryPath, entries);
        }
    }

    public void Update(TEntry entry, EntryCatalogStrategy strategy = EntryCatalogStrategy.Default)
        => Update(entry.Path.GetParent()!, new[] { entry }, strategy);

    public void Update(EntryPath parentDirectory, IEnumerable<TEntry> entries, EntryCatalogStrategy strategy = EntryCatalogStrategy.Default)
    {
        lock (_lock)
        {
            // merged into the known listing (or a new one); same-named entries are replaced
            var listing = GetChildren(parentDirectory, strategy) is { } current
                ? new Dictionary<string, TEntry>(current)
                : new Dictionary<string, TEntry>();
            foreach (var entry in entries)
                listing[entry.Path.Name] = entry;
            Set(parentDirectory, listing.Values, strategy);
        }
    }

    public void Flush()
    {
        // listings are written when they change
    }

    public void Refresh(EntryPath directoryPath)
    {
        lock (_lock)
            _memory.Remove(directoryPath);
    }

    public void Invalidate(EntryPath? directoryPath = null)
    {
        lock (_lock)
        {
            if (directoryPath is null)
            {
                _memory.Clear();
                _fileSystem.TryDelete(_directory, null, EntryAccess.Write, true);
                return;
            }
            _memory.Remove(directoryPath);
            _fileSystem.TryDelete(GetListingPath(directoryPath), null, EntryAccess.Write);
        }
    }

    public void Dispose()
    {
        _memory.Clear();
    }

    private EntryPath GetListingPath(EntryPath directoryPath)
    {
        var hash = SHA256.HashData(Encoding.UTF8.GetBytes(directoryPath.ToString()));
        return _directory / (System.Convert.ToHexString(hash, 0, 16).ToLowerInvariant() + ".json");
    }

    private static string GetName(TEntry entry) => entry.Path.Name;

    private TEntry[]? Read(EntryPath directoryPath)
    {
        var listingPath = GetListingPath(directoryPath);
        try
        {
            using var stream = _fileSystem.Open(listingPath, null, EntryAccess.Read);
            return (TEntry[]?)_serializer.Deserialize(stream, typeof(TEntry[]));
        }
        catch (FileSystem9EntryNotFoundException)
        {
            return null;
        }
        catch (Exception e) when (e is not FileSystem9Exception)
        {
            Log9.WriteWarning($"Catalog listing of {directoryPath} is unreadable, dropped: {e.Message}");
            _fileSystem.TryDelete(listingPath, null, EntryAccess.Write);
            _onCorrupted?.Invoke();
            return null;
        }
    }

    private void EnsureDirectory(EntryPath directory)
    {
        if (_fileSystem.Exists(directory))
            return;
        // the host and protocol levels always exist
        if (directory.GetParent() is { Length: > 2 } parent)
            EnsureDirectory(parent);
        try
        {
            _fileSystem.CreateDirectory(directory);
        }
        catch (FileSystem9EntryAlreadyExistsException)
        {
        }
    }

    private void Write(EntryPath directoryPath, IEnumerable<TEntry> entries)
    {
        var listingPath = GetListingPath(directoryPath);
        EnsureDirectory(_directory);
        using var stream = _fileSystem.Create(listingPath, access: EntryAccess.Write | EntryAccess.Truncate);
        _serializer.Serialize(stream, entries.ToArray(), typeof(TEntry[]));
    }
}
