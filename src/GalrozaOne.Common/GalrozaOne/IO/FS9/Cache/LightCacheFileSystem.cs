/*
 * Wraps an inner IFileSystem9 and caches per-entry values in an IDistributedCache, under string
 * keys built from the entry path and a property name. Each cached value is a byte array: its first
 * byte is a CacheResult tag and the rest is the payload. Set writes that layout and Get splits it
 * back. Values become bytes through a codec registered for their type, or otherwise through the
 * shared JSON serializer. Disposal disposes the inner file system.
 */
using System.Collections;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using GalrozaOne.Aspect;
using GalrozaOne.Serialization;
using Microsoft.Extensions.Caching.Distributed;

namespace GalrozaOne.IO.FS9.Cache;

/// <summary>
/// A light cache file system that is extremely simple. Please don’t use in production, unless you have a very good reason.
/// </summary>
/// <seealso cref="GalrozaOne.Aspect.IAutoDisposable" />
/// <seealso cref="IFileSystem9" />
[LightDispose]
public partial class LightCacheFileSystem : IAutoDisposable, IDisposable, IServiceProvider, IFileSystem9, IComponentSystem9, IDisplayInformationFileSystem9, IVersionFileSystem9, ICacheFileSystem9
{
    private readonly IFileSystem9 _innerFileSystem;
    private readonly IDistributedCache _distributedCache;
    /// <summary>
    /// Codecs keyed by the exact generic type passed to Serialize; the constructor registers
    /// MemoryStream and byte[] so raw content skips JSON.
    /// </summary>
    private readonly Dictionary<Type, ValueCodec> _converters = [];

    /// <summary>
    /// Initializes a new instance of the <see cref="LightCacheFileSystem" /> class.
    /// </summary>
    /// <param name="innerFileSystem">The inner file system.</param>
    /// <param name="distributedCache">The distributed cache.</param>
    public LightCacheFileSystem(IFileSystem9 innerFileSystem, IDistributedCache distributedCache)
    {
        _innerFileSystem = innerFileSystem;
        _distributedCache = distributedCache;
        AddConverter<MemoryStream>(serialized => serialized.ToArray(),
            serialized => new MemoryStream(serialized));
        AddConverter<byte[]>(serialized => serialized, serialized => serialized);
    }

    /// <summary>
    /// Property names whose keys ClearCacheForEntry removes; a newly cached property must be added
    /// here or its value survives writes and deletes.
    /// </summary>
    private static readonly IEnumerable<string> CachedProperties = ["content", "children", "versions", "display"];

    private delegate object DeserializeDelegate(ReadOnlySpan<byte> data);
    private delegate byte[] SerializeDelegate(object value);

    /// <summary>
    /// Tag stored as the first byte of each cached value. None is never stored: Set removes the key
    /// for it, and Get reports it for a missing key.
    /// </summary>
    private enum CacheResult : byte
    {
        None = 0,
        OK = (byte)' ',
        Null = (byte)'0',
        NotFound = (byte)'?'
    }

    /// <summary>
    /// Fallback serializer that writes compact JSON with no spaces or newlines, and writes byte
    /// arrays as Base64 strings.
    /// </summary>
    private static readonly GalrozaOne.Serialization.Serializer Serializer = new SerializerWrapper(new DataContractJsonSerializer(
        DataContractSerializationMapperOptions.AllowNoDataContractObjects
        | DataContractSerializationMapperOptions.MapProperties
        | DataContractSerializationMapperOptions.MapFields
        | DataContractSerializationMapperOptions.AllowMixJsonXmlCase
        | DataContractSerializationMapperOptions.BytesAsBase64String,
        JsonFormatterOptions.NoSpace | JsonFormatterOptions.NoNewLine));

    private static EntryPathComparer PathComparer() => EntryPathComparer.Default;

    /// <inheritdoc />
    public IEnumerable<string> SupportedProtocols => _innerFileSystem.SupportedProtocols;

    /// <inheritdoc />
    public IEnumerable<string> SnapshotSupportedProtocols => _innerFileSystem.SnapshotSupportedProtocols;

    /// <summary>
    /// Wraps typed delegates in an untyped ValueCodec, copying the span to an array before
    /// deserializing. Registering the same type again replaces the earlier codec.
    /// </summary>
    private void AddConverter<TResult>(Func<TResult, byte[]> serialize, Func<byte[], TResult> deserialize)
    {
        _converters[typeof(TResult)] = new ValueCodec(
            bytes => deserialize(bytes.ToArray()),
            value => serialize((TResult)value));
    }

    /// <summary>
    /// For path parts a and b and object content, the key is LCFS:5:a/b*content.
    /// </summary>
    private static string GenerateCacheKey(EntryPath entryPath, string @object)
        => "LCFS:5:" + string.Join('/', entryPath.Parts) + "*" + @object;

    private (byte[] Data, CacheResult Result) Get(string cacheKey)
    {
        var result = _distributedCache.Get(cacheKey);
        // A missing key yields empty data with tag 0, which is CacheResult.None.
        if (result == null)
            return ([], 0);
        // Stored bytes [0x20, 1, 2] split into data [1, 2] and tag OK.
        return (result[1..], (CacheResult)result[0]);
    }

    private void Set(string cacheKey, byte[]? data, CacheResult result)
    {
        switch (result)
        {
            case CacheResult.None:
                _distributedCache.Remove(cacheKey);
                break;
            case CacheResult.OK:
                // The payload follows the tag byte, so data must be non-null here.
                _distributedCache.Set(cacheKey, GalrozaOne.Utility.EnumerableExtensions.ConcatSingle((byte)result, data!).ToArray());
                break;
            case CacheResult.Null:
            case CacheResult.NotFound:
                // Null and NotFound carry no payload, only the tag byte.
                _distributedCache.Set(cacheKey, [(byte)result]);
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(result), result, null);
        }
    }

    private void SetStandard<TValue>(string cacheKey, TValue? obj) where TValue : class
    {
        if (obj == null)
            Set(cacheKey, null, CacheResult.Null);
        else
            Set(cacheKey, Serialize(obj), CacheResult.OK);
    }

    private void RemoveCache(string cacheKey) => _distributedCache.Remove(cacheKey);

    private byte[]? Serialize<TResult>(TResult result)
        where TResult : class
    {
        if (result == null)
            return null;
        // Lookup uses the generic argument, so a subclass of a registered type goes to the JSON
        // serializer.
        if (_converters.TryGetValue(typeof(TResult), out var converter))
            return converter.Serialize(result);
        using var ms = new MemoryStream();
        Serializer.Serialize(ms, result);
        return ms.ToArray();
    }

    /// <inheritdoc />
    public void LightDispose(bool disposing)
    {
        _innerFileSystem.Dispose();
    }

    /// <inheritdoc />
    public void Dispose() => GalrozaOne.Aspect.LightDispose.DisposeSurrogate(this);

    /// <summary>
    /// Pairs a serializer with a deserializer for one type; Deserialize casts the untyped result to
    /// the requested type.
    /// </summary>
    private sealed class ValueCodec
    {
        private readonly SerializeDelegate _serialize;
        private readonly DeserializeDelegate _deserialize;

        public ValueCodec(DeserializeDelegate deserialize, SerializeDelegate serialize)
        {
            _serialize = serialize;
            _deserialize = deserialize;
        }

        public byte[] Serialize<TObjet>(TObjet value) => _serialize(value!);

        public TResult Deserialize<TResult>(ReadOnlySpan<byte> data) => (TResult)_deserialize(data);
    }
}
