using System;
using System.IO;

namespace GalrozaOne.Serialization
{
    /// <summary>
    /// Writes the members of an object to a binary stream and reads them back into an existing instance.
    /// </summary>
    public interface IObjectSerializer
    {
        /// <summary>
        /// Raised when an instance of a member type must be created while reading.
        /// </summary>
        event EventHandler<CreateInstanceEventArgs> CreateInstance;

        void Serialize(BinaryStreamContext context, object item, Type itemType);

        void Deserialize(BinaryStreamContext context, object item, Type itemType);
    }

    /// <summary>
    /// The stream an <see cref="IObjectSerializer"/> reads or writes.
    /// </summary>
    public class BinaryStreamContext
    {
        public BinaryStreamContext(Stream stream)
        {
            Stream = stream;
        }

        public Stream Stream { get; }
    }

    public partial class BinarySerializer
    {
        /// <summary>
        /// The tag of the member-by-member binary format (see <see cref="FastObjectSerializer"/>).
        /// </summary>
        private const ushort FastBinaryTag = 1;

        /// <summary>
        /// Serializes the item: a two-byte tag (high byte first) naming the format, then the item in that format.
        /// </summary>
        /// <exception cref="FormatException">Error during serialization</exception>
        public void Serialize(Stream outputStream, object item, Type itemType)
        {
            try
            {
                WriteItemLength(outputStream, FastBinaryTag);
                GetSerializer(FastBinaryTag).Serialize(new BinaryStreamContext(outputStream), item, itemType);
            }
            catch (FormatException) { throw; }
            catch (Exception exception)
            {
                throw new FormatException("Invalid format during serialization", exception);
            }
        }

        public void Serialize(BinaryStreamContext context, object item, Type itemType)
            => Serialize(context.Stream, item, itemType);

        public void Deserialize(BinaryStreamContext context, object item, Type itemType)
            => DeserializeItem(context.Stream, item, itemType);

        private static void WriteItemLength(Stream stream, ushort value)
        {
            stream.WriteByte((byte)(value >> 8));
            stream.WriteByte((byte)value);
        }

        private IObjectSerializer GetSerializer(ushort serializerTag) => serializerTag switch
        {
            FastBinaryTag => GetSerializer<FastObjectSerializer>(),
            _ => throw new FormatException($"Unknown binary format {serializerTag}")
        };
    }

    /// <summary>
    /// The member-by-member binary format of <see cref="FastBinarySerializer"/>, filling existing instances.
    /// </summary>
    internal sealed class FastObjectSerializer : IObjectSerializer
    {
        private readonly FastBinarySerializer _serializer = new();

        public event EventHandler<CreateInstanceEventArgs> CreateInstance
        {
            add => _serializer.CreateInstance += value;
            remove => _serializer.CreateInstance -= value;
        }

        public void Serialize(BinaryStreamContext context, object item, Type itemType)
            => _serializer.WriteObjectMembers(new CountingStream(context.Stream), item, item.GetType());

        public void Deserialize(BinaryStreamContext context, object item, Type itemType)
            => _serializer.ReadObject(new CountingStream(context.Stream), item, itemType);
    }
}
