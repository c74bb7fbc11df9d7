using System;
using System.Collections.Generic;
using System.IO;
using GalrozaOne.Events;

namespace GalrozaOne.Serialization
{
    /// <summary>
    /// A replacement for BinaryFormatter
    /// </summary>
    /// <seealso cref="ISerializer" />
    public partial class BinarySerializer : ISerializer, IObjectSerializer
    {
        private readonly bool _compactFormat;

        /// <summary>
        /// The serializer instances
        /// </summary>
        private readonly IDictionary<Type, object> _serializerInstances = new Dictionary<Type, object>();

        /// <summary>
        /// Initializes a new instance of the <see cref="BinarySerializer"/> class.
        /// </summary>
        /// <param name="compactFormat">if set to <c>true</c>, format is compact (no header)</param>
        public BinarySerializer(bool compactFormat = false)
        {
            _compactFormat = compactFormat;
        }

        /// <summary>
        /// Occurs when an instance needs to be created.
        /// Implement this, and set instance, if you need a special constructor for serialized instance.
        /// </summary>
        public event EventHandler<CreateInstanceEventArgs> CreateInstance;

        /// <summary>
        /// Gets the serializer.
        /// </summary>
        /// <typeparam name="TSerializer">The type of the serializer.</typeparam>
        /// <returns></returns>
        private TSerializer GetSerializer<TSerializer>() where TSerializer : class, IObjectSerializer, new()
        {
            // The instance cache is shared across threads, so lookup and insertion happen under
            // one lock to keep two threads from each creating and wiring a serializer of the same
            // type.
            lock (_serializerInstances)
            {
                object serializer;
                if (_serializerInstances.TryGetValue(typeof(TSerializer), out serializer))
                    return (TSerializer)serializer;
                var binarySerializer = new TSerializer();
                // Forwards the inner serializer's creation requests to this instance's
                // subscribers, with this instance as sender, so a caller hooks the event once on
                // the outer serializer.
                binarySerializer.CreateInstance += (sender, args) => CreateInstance.Raise(this, args);
                _serializerInstances[typeof(TSerializer)] = serializer = binarySerializer;
                return binarySerializer;
            }
        }

        /// <summary>
        /// Reads the item length.
        /// </summary>
        /// <returns>Item length</returns>
        private static ushort ReadItemLength(Stream stream)
        {
            // The length is stored high byte first; filling index 1 then 0 gives the value
            // BitConverter expects on a little-endian machine. For example, bytes 0x01 0x02 read
            // as 0x0102, which is 258.
            var lengthBytes = new byte[2];
            lengthBytes[1] = (byte)stream.ReadByte();
            lengthBytes[0] = (byte)stream.ReadByte();
            return BitConverter.ToUInt16(lengthBytes, 0);
        }

        /// <summary>
        /// Deserializes the item.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <param name="item">The item.</param>
        /// <param name="itemType">Type of the item.</param>
        private void DeserializeItem(Stream stream, object item, Type itemType)
        {
            var deserializationStream = new BinaryStreamContext(stream);
            // The first two bytes of an item select which reader handles the rest of the stream.
            var serializerTag = ReadItemLength(stream);
            var reader = GetSerializer(serializerTag);
            reader.Deserialize(deserializationStream, item, itemType);
        }

        /// <summary>
        /// Deserializes using specified stream and item type.
        /// </summary>
        /// <param name="inputStream">The input stream.</param>
        /// <param name="itemType">Type of the item.</param>
        /// <returns>
        /// A <see cref="System.Object" />
        /// </returns>
        /// <exception cref="System.FormatException"></exception>
        public object Deserialize(Stream inputStream, Type itemType)
        {
            try
            {
                // The instance is created before reading, by a CreateInstance handler if one sets it,
                // else even through non-public constructors, and the reader then fills it in place.
                // Without a handler the type therefore needs a parameterless constructor.
                var args = CreateInstance.Raise(this, new CreateInstanceEventArgs(itemType));
                var item = args.InstanceSet ? args.Instance : Activator.CreateInstance(itemType, nonPublic: true);
                DeserializeItem(inputStream, item, itemType);
                return item;
            }
            catch (FormatException) { throw; }
            catch (Exception exception)
            {
                throw new FormatException("Invalid format during deserialization", exception);
            }
        }
    }
}
