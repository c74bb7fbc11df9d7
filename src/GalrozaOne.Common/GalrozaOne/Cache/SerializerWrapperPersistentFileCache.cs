using System;
using System.IO;
using System.Security.Cryptography;
using GalrozaOne.IO.FS9;
using GalrozaOne.Serialization;
using GalrozaOne.Utility;

namespace GalrozaOne.Cache;
/// <summary>
/// A wrapper that creates a cache from serializers
/// </summary>
public class SerializerWrapperPersistentFileCache<TKey, TValue> : PersistentFileCache<TKey, TValue>
{
    /// <summary>
    /// Key serializer
    /// </summary>
    private readonly Serializer _keySerializer;

    /// <summary>
    /// Value serializer
    /// </summary>
    private readonly Serializer _valueSerializer;

    /// <summary>
    /// The file extensions
    /// </summary>
    private readonly string _fileExtensions;

    /// <summary>
    /// Initializes a new instance of the <see cref="SerializerWrapperPersistentFileCache{TKey, TValue}" /> class.
    /// </summary>
    /// <param name="keySerializer">The key serializer.</param>
    /// <param name="valueSerializer">The value serializer.</param>
    /// <param name="id">The cache identifier.</param>
    /// <param name="expiration">The expiration.</param>
    /// <param name="slidingExpiration"><c>true</c> if expiration should be sliding.</param>
    /// <param name="capacity">The storage capacity.</param>
    /// <param name="fileExtension">The file extension.</param>
    /// <param name="folderPath">The folder path.</param>
    public SerializerWrapperPersistentFileCache(Serializer keySerializer, Serializer valueSerializer, string id,
                TimeSpan expiration, bool slidingExpiration = false, int? capacity = default, string fileExtension = "", EntryPath? folderPath = default)
        : base(id, expiration, slidingExpiration, capacity, folderPath)
    {
        _keySerializer = keySerializer;
        _valueSerializer = valueSerializer;
        _fileExtensions = fileExtension;
    }

    /// <summary>
    /// Gets the file relative path.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <returns>Relative path</returns>
    protected override EntryPath GetFileRelativePath(TKey key)
    {
        // The base name is the Base32 text of the key bytes; the extension is added to the file
        // name only.
        var itemPath = base.GetFileRelativePath(key);
        if (_fileExtensions.IsNullOrEmpty())
            return itemPath;
        return itemPath.GetParent() / (itemPath.Name + _fileExtensions);
    }

    /// <summary>
    /// Gets the key.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <returns>Key content</returns>
    protected override byte[] GetKey(TKey key)
    {
        // The key is hashed after serialization, so any key maps to a fixed-length file name; two
        // keys that serialize to the same bytes share one entry.
        using var sha1 = SHA1.Create();
        using var keyStream = new MemoryStream();
        _keySerializer.Serialize(keyStream, key);
        var bytes = keyStream.ToArray();
        sha1.TransformFinalBlock(bytes, 0, bytes.Length);
        // Hash is set once TransformFinalBlock has run, which is why the null-forgiving operator
        // holds.
        return sha1.Hash!;
    }

    /// <summary>
    /// Reads
    /// </summary>
    /// <param name="stream">The stream.</param>
    protected override TValue Read(Stream stream) => _valueSerializer.Deserialize<TValue>(stream);

    /// <summary>
    /// Writes the specified value.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <param name="stream">The stream.</param>
    protected override void Write(TValue value, Stream stream) => _valueSerializer.Serialize(stream, value);
}
