/*
 * Routes each call to a per-type serializer built by the factory and kept in a memory cache.
 * Serializing keys the cache by the item's runtime type, so the item must not be null, while
 * deserializing keys it by the requested type.
 */
namespace GalrozaOne.Serialization
{
    /// <summary>
    /// Associates a serializer to every type
    /// </summary>
    public class TypeSerializer : Serializer
    {
        private readonly Func<Type, Serializer> _factory;
        private readonly Cache.ICache<Type, Serializer> _typeCache = new Cache.MemoryCache<Type, Serializer>(10, true);

        public TypeSerializer(Func<Type, Serializer> factory, string mimeType) : base(new[] { mimeType }) => _factory = factory;

        public override void Serialize(Stream outputStream, object item, Type itemType) =>
            _typeCache.Get(item.GetType(), _factory).Serialize(outputStream, item, itemType);

        public override object Deserialize(Stream inputStream, Type itemType) =>
            _typeCache.Get(itemType, _factory).Deserialize(inputStream, itemType);
    }
}
