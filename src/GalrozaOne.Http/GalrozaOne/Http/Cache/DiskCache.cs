using System.IO;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;

namespace GalrozaOne.Http.Cache;

/// <summary>
/// Cache kept in files (one per key, data-contract XML) under a directory, so that values outlive the process.
/// Entries older than the time to live are dropped.
/// </summary>
public sealed class DiskCache<T> : ICache<T>
    where T : class
{
    private readonly string _directory;
    private readonly TimeSpan _timeToLive;
    private readonly DataContractSerializer _serializer = new(typeof(T));
    private readonly object _lock = new();

    /// <param name="id">Name of the cache (sub-directory).</param>
    /// <param name="timeToLive">Time after its last write when an entry is dropped.</param>
    /// <param name="cleanup">True to start from an empty cache.</param>
    /// <param name="path">Base directory; the temporary directory when null.</param>
    public DiskCache(string id, TimeSpan timeToLive, bool cleanup, string? path)
    {
        _timeToLive = timeToLive;
        _directory = Path.Combine(path ?? Path.GetTempPath(), id);
        Directory.CreateDirectory(_directory);
        if (cleanup)
            foreach (var file in Directory.GetFiles(_directory, "*.cache"))
                TryDelete(file);
    }

    private string GetPath(string key) =>
        Path.Combine(_directory, Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(key))) + ".cache");

    private bool HasExpired(string file) => File.GetLastWriteTimeUtc(file) + _timeToLive < DateTime.UtcNow;

    public T this[string key]
    {
        get
        {
            var file = GetPath(key);
            lock (_lock)
            {
                if (!File.Exists(file))
                    return null;
                if (HasExpired(file))
                {
                    TryDelete(file);
                    return null;
                }
                try
                {
                    using var stream = File.OpenRead(file);
                    return (T)_serializer.ReadObject(stream);
                }
                catch (SerializationException)
                {
                    TryDelete(file);
                    return null;
                }
            }
        }
        set
        {
            var file = GetPath(key);
            lock (_lock)
            {
                if (value == null)
                {
                    TryDelete(file);
                    return;
                }
                using var stream = File.Create(file);
                _serializer.WriteObject(stream, value);
            }
        }
    }

    public int Count
    {
        get
        {
            lock (_lock)
                return Directory.GetFiles(_directory, "*.cache").Count(f => !HasExpired(f));
        }
    }

    public void Remove(string key)
    {
        lock (_lock)
            TryDelete(GetPath(key));
    }

    private static void TryDelete(string file)
    {
        try { File.Delete(file); }
        catch (IOException) { }
        catch (UnauthorizedAccessException) { }
    }

    public void Dispose()
    {
    }
}
