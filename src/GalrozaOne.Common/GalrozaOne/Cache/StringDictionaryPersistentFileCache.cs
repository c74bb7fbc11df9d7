using System.IO;
using System.Security.Cryptography;
using System.Text;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Security;
using GalrozaOne.Utility;

namespace GalrozaOne.Cache;

/// <summary>
/// File cache for a string-to-string dictionary
/// </summary>
public class StringDictionaryPersistentFileCache : PersistentFileCache9<string, string>
{
    public StringDictionaryPersistentFileCache(IFileSystem9? fileSystem, TimeSpan? expiration, bool slidingExpiration = false, int? capacity = null, EntryPath? cacheDirectory = null, IdentitySource? identitySource = null)
        : base(fileSystem, expiration, slidingExpiration, capacity, cacheDirectory, identitySource)
    {
    }

    #region Path management
    /// <summary>
    /// Gets the key path.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <returns></returns>
    protected override EntryPath GetKeyPath(string key) => Directory / GetKeyFileName(key);

    /// <summary>
    /// Keys of 250 characters or more, or containing characters not allowed in file names, are
    /// replaced by a base32 SHA-1 hash; such keys cannot be recovered from the file name.
    /// </summary>
    private static string GetKeyFileName(string key)
    {
        if (key.Length < 250 && key.IndexOfAny(Path.GetInvalidFileNameChars()) < 0)
            return key;
        // A new hasher is created per call because the static method shares no state.
        using var sha1 = SHA1.Create();
        return sha1.ComputeHash(Encoding.UTF8.GetBytes(key)).ToBase32String(false);
    }
    #endregion

    #region Serialization
    /// <summary>
    /// Gets the key.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <returns></returns>
    protected override byte[] GetKey(string key) => throw new InvalidOperationException();

    /// <summary>
    /// Writes the specified value to the cache.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <param name="stream">The stream.</param>
    /// <param name="entryPath">Path to the file (for logging purpose)</param>
    protected override void Write(string value, Stream stream, EntryPath entryPath)
    {
        // The file holds the raw UTF-8 text with no length prefix or header.
        var bytes = Encoding.UTF8.GetBytes(value);
        stream.Write(bytes, 0, bytes.Length);
    }

    /// <summary>
    /// Reads the data from the cache stream.
    /// </summary>
    /// <param name="stream">The stream.</param>
    /// <returns></returns>
    protected override string Read(Stream stream)
    {
        // The whole stream is the value, so its length sizes the buffer; this requires a seekable
        // stream.
        var bytes = new byte[stream.Length];
        // ReadAll loops until the buffer is full, since a single Read may return fewer bytes.
        stream.ReadAll(bytes, 0, bytes.Length);
        return Encoding.UTF8.GetString(bytes);
    }
    #endregion
}
