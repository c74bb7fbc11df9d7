/*
 * Stores cache entries through the base file cache, using a 128-bit XxHash of each key as its
 * identity and MessagePack for values. One serializer instance handles key hashing, writing and
 * reading.
 */
using System;
using System.IO;
using System.IO.Hashing;
using System.Text;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Security;
using GalrozaOne.Serialization;
using GalrozaOne.Utility;

namespace GalrozaOne.Cache;

public class HashPersistentFileCache<TKey, TValue> : PersistentFileCache9<TKey, TValue>
{
    private readonly Serializer _messagePackSerializer = Serializer.CreateMessagePackSerializer();

    public HashPersistentFileCache(IFileSystem9 fileSystem, TimeSpan? expiration, bool slidingExpiration = false, int? capacity = null, EntryPath? cacheDirectory = null, IdentitySource? identitySource = null)
        : base(fileSystem, expiration, slidingExpiration, capacity, cacheDirectory, identitySource)
    {
    }

    protected override byte[] GetKey(TKey key)
    {
        byte[] bytes;
        // A key that implements ILiteralParameter is hashed from its literal text, with null
        // treated as empty. Equal literals therefore map to the same entry.
        if (key is ILiteralParameter keyLiteralParameter)
            bytes = Encoding.UTF8.GetBytes(keyLiteralParameter.ToLiteralParameter() ?? "");
        else
            bytes = _messagePackSerializer.ToBytes(key);
        // Returns a fixed 16-byte hash, whatever the key's length.
        return XxHash128.Hash(bytes);
    }

    protected override void Write(TValue value, Stream stream, EntryPath entryPath) => _messagePackSerializer.Serialize(stream, value);

    protected override TValue Read(Stream stream) => _messagePackSerializer.Deserialize<TValue>(stream);
}
