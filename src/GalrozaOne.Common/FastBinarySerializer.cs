/*
 * Converts object graphs to and from a length-prefixed binary format by reflecting over members
 * marked for serialization. Serialize and Deserialize wrap the caller's stream in a CountingStream
 * and enter the member-list writer or reader. From there, WriteValueCore and ReadValueCore
 * dispatch on the declared type to the routines for scalars, strings, arrays, nullables and
 * DateTime, and recurse into member lists for any other non-primitive type. Member lists come from
 * a per-type MemberMap cached in a static dictionary shared by every serializer instance. Scalar
 * reads share one per-thread scratch buffer, so each value is converted before the next read
 * reuses it.
 */
using GalrozaOne.Events;
using System.Collections.Generic;
using System.Reflection;
using GalrozaOne.Utility;
using System.ComponentModel;
using System.IO;
using System.Text;
using System;
using System.Linq;
using GalrozaOne.Serialization;

/// <summary>
/// Subscribers to CreateInstance can supply the objects for nested members during deserialization.
/// The root object passed to Deserialize is created directly and does not raise the event.
/// </summary>
internal class FastBinarySerializer : GalrozaOne.Serialization.Serializer, ICreateInstanceNotifier
{
    #region Factory
    /// <inheritdoc />
    public event EventHandler<CreateInstanceEventArgs> CreateInstance;
    #endregion

    /// <summary>
    /// Scratch space for reads. Because it is thread-static, concurrent threads can deserialize
    /// without overwriting each other's bytes.
    /// </summary>
    [ThreadStatic]
    private static byte[] _byteBuffer;

    /// <summary>
    /// Shared across all instances and threads, so every access goes through the lock in
    /// GetMemberMap.
    /// </summary>
    private static readonly IDictionary<Type, MemberMap> MemberMaps = new Dictionary<Type, MemberMap>();

    /// <summary>
    /// Returns the thread's buffer, growing it when it is too small. The array may be longer than
    /// length, and only its first length bytes are meaningful. Callers must finish with the
    /// contents before any other read calls this again.
    /// </summary>
    private static byte[] ByteBuffer(int length)
    {
        // The buffer is replaced, never shrunk. After an 8-byte read, a later 2-byte read reuses
        // the same 8-byte array.
        if (_byteBuffer == null || _byteBuffer.Length < length)
            _byteBuffer = new byte[length];
        return _byteBuffer;
    }

    #region Serialize
    /// <inheritdoc />
    public override void Serialize(System.IO.Stream stream, object instance, Type type)
        => WriteObjectMembers(new CountingStream(stream), instance, type);
    #endregion

    #region Deserialize
    /// <inheritdoc />
    public override object Deserialize(System.IO.Stream stream, Type type)
    {
        // Serialize starts the stream with the root object's member count, so the root is filled
        // by ReadObject rather than ReadValue.
        var instance = ReflectionExtensions.CreateInstanceOrUninitializedObject(type);
        ReadObject(new CountingStream(stream), instance, type);
        return instance;
    }
    #endregion

    #region Bytes
    /// <summary>
    /// Writes the bytes.
    /// </summary>
    protected virtual void WriteBytes(CountingStream stream, byte[] bytes) => stream.Write(bytes, 0, bytes.Length);

    /// <summary>
    /// Writes the bytes.
    /// </summary>
    protected virtual void WriteBytesReversed(CountingStream stream, byte[] bytes, int length)
    {
        // Emits the first length bytes from last to first. For WriteInt32(1) on a little-endian
        // machine, BitConverter gives 01 00 00 00 and the stream receives 00 00 00 01.
        for (var i = length - 1; i >= 0; i--)
            stream.WriteByte(bytes[i]);
    }

    /// <summary>
    /// Reads the bytes.
    /// </summary>
    protected virtual void ReadBytes(CountingStream stream, byte[] bytes, int count)
    {
        // Loops because a single Read may return fewer bytes than requested. It stops early when
        // Read returns zero or less, leaving the rest of the array as it was.
        var offset = 0;
        while (offset < count)
        {
            var read = stream.Read(bytes, offset, count - offset);
            if (read <= 0)
                break;
            offset += read;
        }
    }

    /// <summary>
    /// Reads the bytes.
    /// </summary>
    protected virtual void ReadBytesReversed(CountingStream stream, byte[] bytes, int count)
    {
        // Fills the buffer from the end, so bytes written by WriteBytesReversed come back in
        // BitConverter's order.
        for (var i = count - 1; i >= 0; i--)
            bytes[i] = (byte)stream.ReadByte();
    }
    #endregion

    #region Bools
    /// <summary>
    /// Writes the bool.
    /// </summary>
    protected virtual void WriteBool(CountingStream stream, bool value) => WriteBytes(stream, new[] { (byte)(value ? 1 : 0) });
    /// <summary>
    /// Reads the boolean.
    /// </summary>
    /// <returns></returns>
    protected virtual bool ReadBool(CountingStream stream)
    {
        var bytes = ByteBuffer(1);
        ReadBytes(stream, bytes, 1);
        // Any nonzero byte reads as true, though WriteBool only emits 0 or 1.
        return bytes[0] != 0;
    }
    #endregion

    #region Primitives
    /// <summary>
    /// Writes the short.
    /// </summary>
    protected virtual void WriteInt16(CountingStream stream, short value) => WriteBytesReversed(stream, BitConverter.GetBytes(value), 2);

    /// <summary>
    /// Reads the short.
    /// </summary>
    protected short ReadInt16(CountingStream stream)
    {
        // The value is converted at once because the next read on this thread overwrites the
        // shared buffer.
        var bytes = ByteBuffer(2);
        ReadBytesReversed(stream, bytes, 2);
        return BitConverter.ToInt16(bytes, 0);
    }

    /// <summary>
    /// Writes the u short.
    /// </summary>
    protected virtual void WriteUInt16(CountingStream stream, ushort value) => WriteBytesReversed(stream, BitConverter.GetBytes(value), 2);

    /// <summary>
    /// Read the u short.
    /// </summary>
    protected virtual ushort ReadUInt16(CountingStream stream)
    {
        var bytes = ByteBuffer(2);
        ReadBytesReversed(stream, bytes, 2);
        return BitConverter.ToUInt16(bytes, 0);
    }

    /// <summary>
    /// Writes the int.
    /// </summary>
    protected virtual void WriteInt32(CountingStream stream, int value) => WriteBytesReversed(stream, BitConverter.GetBytes(value), 4);

    /// <summary>
    /// Reads the int.
    /// </summary>
    protected int ReadInt32(CountingStream stream)
    {
        var bytes = ByteBuffer(4);
        ReadBytesReversed(stream, bytes, 4);
        return BitConverter.ToInt32(bytes, 0);
    }

    /// <summary>
    /// Writes the u int.
    /// </summary>
    protected virtual void WriteUInt32(CountingStream stream, uint value) => WriteBytesReversed(stream, BitConverter.GetBytes(value), 4);

    /// <summary>
    /// Reads the u int.
    /// </summary>
    protected uint ReadUInt32(CountingStream stream)
    {
        var bytes = ByteBuffer(4);
        ReadBytesReversed(stream, bytes, 4);
        return BitConverter.ToUInt32(bytes, 0);
    }

    /// <summary>
    /// Writes the long.
    /// </summary>
    protected virtual void WriteInt64(CountingStream stream, long value) => WriteBytesReversed(stream, BitConverter.GetBytes(value), 8);

    /// <summary>
    /// Reads the long.
    /// </summary>
    protected long ReadInt64(CountingStream stream)
    {
        var bytes = ByteBuffer(8);
        ReadBytesReversed(stream, bytes, 8);
        return BitConverter.ToInt64(bytes, 0);
    }

    /// <summary>
    /// Writes the float.
    /// </summary>
    protected virtual void WriteSingle(CountingStream stream, float value) => WriteBytesReversed(stream, BitConverter.GetBytes(value), 4);

    /// <summary>
    /// Reads the float.
    /// </summary>
    protected float ReadSingle(CountingStream stream)
    {
        var bytes = ByteBuffer(4);
        ReadBytesReversed(stream, bytes, 4);
        return BitConverter.ToSingle(bytes, 0);
    }

    /// <summary>
    /// Writes the double.
    /// </summary>
    protected virtual void WriteDouble(CountingStream stream, double value) => WriteBytesReversed(stream, BitConverter.GetBytes(value), 8);

    /// <summary>
    /// Reads the double.
    /// </summary>
    protected double ReadDouble(CountingStream stream)
    {
        var bytes = ByteBuffer(8);
        ReadBytesReversed(stream, bytes, 8);
        return BitConverter.ToDouble(bytes, 0);
    }

    /// <summary>
    /// Writes the decimal.
    /// </summary>
    protected virtual void WriteDecimal(CountingStream stream, decimal value)
    {
        // Decimal.GetBits returns four ints, each written reversed, for 16 bytes in all.
        foreach (var bit in Decimal.GetBits(value))
            WriteBytesReversed(stream, BitConverter.GetBytes(bit), 4);
    }

    /// <summary>
    /// Reads the decimal.
    /// </summary>
    protected decimal ReadDecimal(CountingStream stream)
    {
        // bits must be its own array, not the shared buffer, because the buffer is reused for each
        // of the four reads.
        var bits = new int[4];
        var bytes = ByteBuffer(4);
        for (var i = 0; i < bits.Length; i++)
        {
            ReadBytesReversed(stream, bytes, 4);
            bits[i] = BitConverter.ToInt32(bytes, 0);
        }
        // new decimal(int[]) rebuilds the value from the four ints in the same order GetBits
        // produced them.
        return new decimal(bits);
    }
    #endregion

    #region Bytes
    /// <summary>
    /// Writes the byte array.
    /// </summary>
    protected virtual void WriteByteArray(CountingStream stream, byte[] bytes)
    {
        if (bytes == null)
        {
            // A length of -1 marks null. An empty array is written as length 0 followed by no
            // bytes, so the two stay distinct.
            WriteLength(-1, stream);
            return;
        }
        WriteLength(bytes.Length, stream);
        WriteBytes(stream, bytes);
    }

    /// <summary>
    /// Reads the byte array.
    /// </summary>
    protected virtual byte[] ReadByteArray(CountingStream stream)
    {
        var length = ReadLength(stream);
        // The size limit is checked before the null marker, so an oversized length is rejected
        // before any allocation. A length of -1 passes this check and returns null below.
        if (length > UnitsUtility.MiB(100))
            throw new FormatException($"Error during deserialization, binary data too long ({length} bytes)");
        if (length == -1)
            return null;
        // Any other negative length cannot come from WriteByteArray and is treated as malformed
        // input.
        if (length < 0)
            throw new FormatException($"Error during deserialization, invalid binary data length ({length})");
        var result = new byte[length];
        ReadBytes(stream, result, length);
        return result;
    }
    #endregion

    #region Strings
    /// <summary>
    /// Writes the string.
    /// </summary>
    protected virtual void WriteString(CountingStream stream, string value)
        => WriteByteArray(stream, value ==
      null ? null : Encoding.UTF8.GetBytes(value));

    /// <summary>
    /// Reads the string.
    /// </summary>
    protected virtual string ReadString(CountingStream stream)
    {
        // Strings use the byte-array framing, so the prefix counts UTF-8 bytes, not characters.
        // For example, "hé" is written as length 3 followed by 68 C3 A9, and null round-trips
        // through the -1 marker.
        var bytes = ReadByteArray(stream);
        if (bytes == null)
            return null;
        return Encoding.UTF8.GetString(bytes);
    }
    #endregion

    #region Guids
    /// <summary>
    /// Writes the guid.
    /// </summary>
    protected virtual void WriteGuid(CountingStream stream, Guid value) => WriteByteArray(stream, value.ToByteArray());

    /// <summary>
    /// Reads the guid.
    /// </summary>
    protected virtual Guid ReadGuid(CountingStream stream)
    {
        // A Guid is written as its 16-byte ToByteArray form behind a 4-byte length prefix.
        var bytes = ReadByteArray(stream);
        // Only a -1 length yields Guid.Empty. An array of any length other than 16 reaches the
        // Guid constructor, which rejects it.
        if (bytes == null)
            return Guid.Empty;
        return new Guid(bytes);
    }
    #endregion
    #region Arrays
    /// <summary>
    /// Serializes the array.
    /// </summary>
    protected virtual void WriteArray(CountingStream stream, Array objects, Type elementType)
    {
        // Null arrays use the same -1 length marker as byte arrays and strings.
        if (objects == null)
            WriteLength(-1, stream);
        else
        {
            WriteLength(objects.Length, stream);
            // Elements are written with the declared element type, not each element's runtime
            // type. A derived object in a base-typed array is therefore written with the base
            // type's members only.
            for (int index = 0; index < objects.Length; index++)
                WriteValue(stream, objects.GetValue(index), elementType);
        }
    }


    /// <summary>
    /// Deserializes the array.
    /// </summary>
    protected virtual Array ReadArray(CountingStream stream, Type elementType)
    {
        // The checks mirror ReadByteArray, but here the negative check comes first, and the limit
        // bounds the element count rather than the byte count.
        var count = ReadLength(stream);
        if (count == -1)
            return null;
        if (count < 0)
            throw new FormatException($"Error during deserialization, invalid array length ({count})");
        if (count > UnitsUtility.MiB(100))
            throw new FormatException($"Error during deserialization, array too long ({count} elements)");
        // Array.CreateInstance builds an array of the exact element type, so SetValue accepts the
        // values ReadValue returns.
        var result = Array.CreateInstance(elementType, count);
        for (var index = 0; index < count; index++)
        {
            var element = ReadValue(stream, elementType);
            result.SetValue(element, index);
        }
        return result;
    }
    #endregion

    #region Serializable types
    /// <summary>
    /// Serializes the serializable.
    /// </summary>
    protected virtual void WriteObject(CountingStream stream, object instance)
    {
        // A presence byte precedes the value: 0 for null, or 1 followed by the value.
        if (instance == null)
            WriteBool(stream, false);
        else
        {
            WriteBool(stream, true);
            // Uses the runtime type. Boxing a Nullable<T> that has a value yields a boxed T, so
            // the value is written as T.
            WriteValue(stream, instance, instance.GetType());
        }
    }

    /// <summary>
    /// Deserializes the serializable.
    /// </summary>
    protected virtual object ReadNullable(CountingStream stream, Type type)
    {
        var isPresent = ReadBool(stream);
        if (!isPresent)
            return null;
        return ReadValue(stream, type);
    }
    #endregion

    #region DateTime
    /// <summary>
    /// Writes the date time.
    /// </summary>
    /// <param name="stream">The stream.</param>
    /// <param name="dateTime">The date time.</param>
    protected virtual void WriteDateTime(CountingStream stream, DateTime dateTime)
    {
        // Ticks and Kind are stored separately so the DateTimeKind survives the round trip. The
        // whole value takes 12 bytes.
        WriteInt64(stream, dateTime.Ticks);
        WriteInt32(stream, (int)dateTime.Kind);
    }

    /// <summary>
    /// Reads the date time.
    /// </summary>
    /// <param name="stream">The stream.</param>
    /// <returns></returns>
    protected virtual DateTime ReadDateTime(CountingStream stream)
    {
        var ticks = ReadInt64(stream);
        var kind = (DateTimeKind)(ReadInt32(stream));
        return new DateTime(ticks, kind);
    }
    #endregion

    #region Serialize object/values

    /// <summary>
    /// Serializes the value.
    /// </summary>
    protected virtual void WriteValue(CountingStream stream, object value, Type type) => WriteValueCore(stream, value, type);

    private void WriteValueCore(CountingStream stream, object value, Type type)
    {
        // Dispatches on the declared type passed in, not the value's runtime type. byte[] must be
        // matched before the IsArray branch, which would send each byte to the primitive check.
        // Enums recurse straight into WriteValueCore with their underlying type, bypassing any
        // WriteValue override. Primitives not matched above, such as byte, sbyte, char or ulong,
        // including enums backed by them, throw ArgumentException.
        if (type == typeof(bool))
            WriteBool(stream, (bool)value);
        else if (type == typeof(short))
            WriteInt16(stream, (short)value);
        else if (type == typeof(ushort))
            WriteUInt16(stream, (ushort)value);
        else if (type == typeof(int))
            WriteInt32(stream, (int)value);
        else if (type == typeof(uint))
            WriteUInt32(stream, (uint)value);
        else if (type == typeof(long))
            WriteInt64(stream, (long)value);
        else if (type == typeof(float))
            WriteSingle(stream, (float)value);
        else if (type == typeof(double))
            WriteDouble(stream, (double)value);
        else if (type == typeof(decimal))
            WriteDecimal(stream, (decimal)value);
        else if (type == typeof(byte[]))
            WriteByteArray(stream, (byte[])value);
        else if (type == typeof(string))
            WriteString(stream, (string)value);
        else if (type == typeof(Guid))
            WriteGuid(stream, (Guid)value);
        else if (type.IsArray)
            WriteArray(stream, (Array)value, type.GetElementType());
        else if (IsNullable(type))
            WriteObject(stream, value);
        else if (type.IsEnum)
            WriteValueCore(stream, value, Enum.GetUnderlyingType(type));
        else if (type == typeof(DateTime))
            WriteDateTime(stream, (DateTime)value);
        else if (type.IsPrimitive)
            throw new ArgumentException(type.ToString());
        else
            WriteObjectMembers(stream, value, type);
    }

    /// <summary>
    /// Maps serialized names to member descriptors for one type. Each map is built once by
    /// CreateMemberMap and then cached.
    /// </summary>
    protected sealed class MemberMap
    {
        /// <summary>
        /// Keys are serialized names, which may differ from the member names, and are the names
        /// that appear in the stream.
        /// </summary>
        public readonly IDictionary<string, MemberDescriptor> Members = new Dictionary<string, MemberDescriptor>();
    }

    /// <summary>
    /// SerializedType selects the write and read routine for the member's value. DeclaredType is
    /// set to the same value when the descriptor is created.
    /// </summary>
    protected sealed class MemberDescriptor
    {
        public string Name;
        public Type SerializedType;
        public Type DeclaredType;
        /// <summary>
        /// When false, a null member is left out of both the count and the stream.
        /// </summary>
        public bool SerializeIfNull;
        /// <summary>
        /// One accessor can cover several reflected members that share a serialized name; they are
        /// combined through AddMember.
        /// </summary>
        public MemberAccessor Accessor;
    }

    /// <summary>
    /// The map is built inside the lock, so concurrent first requests for a type build it once;
    /// later calls return the cached map.
    /// </summary>
    protected MemberMap GetMemberMap(Type type)
    {
        lock (MemberMaps)
        {
            if (MemberMaps.TryGetValue(type, out var memberMap))
                return memberMap;
            memberMap = CreateMemberMap(type);
            MemberMaps[type] = memberMap;
            return memberMap;
        }
    }

    /// <summary>
    /// Walks from the given type up through its base types, because GetMembers on a derived type
    /// does not return private members declared in its bases.
    /// </summary>
    private static MemberMap CreateMemberMap(Type type)
    {
        var result = new MemberMap();
        var notBase = new HashSet<string>();
        for (; type != null; type = type.BaseType)
        {
            foreach (var member in type.GetMembers(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy))
            {
                // Members without a serialization marker get a null name and are ignored.
                var (name, serializeIfNull) = GetSerializedName(member);
                if (name == null)
                    continue;
                // notBase holds names already taken at more derived levels, so a base member with
                // the same serialized name is skipped rather than merged.
                if (notBase.Contains(name))
                    continue;
                if (!result.Members.TryGetValue(name, out var memberDescriptor))
                {
                    // The first member found under a name fixes its SerializedType and
                    // SerializeIfNull. Later members with that name only extend the accessor.
                    var serializedType = SerializableUtility.GetSerializedType(member);
                    result.Members[name] = memberDescriptor = new MemberDescriptor
                    {
                        Name = name,
                        SerializeIfNull = serializeIfNull,
                        SerializedType = serializedType,
                        DeclaredType = serializedType,
                    };
                }
                memberDescriptor.Accessor = memberDescriptor.Accessor == null ? new MemberAccessor(member, false) : memberDescriptor.Accessor.AddMember(member);
            }
            // Names are added after the level finishes, so duplicates within one level still reach
            // the merge above.
            notBase.AddRange(result.Members.Keys);
        }
        return result;
    }

    /// <summary>
    /// Gets the serialized name.
    /// </summary>
    /// <param name="memberInfo">The member info.</param>
    /// <returns></returns>
    private static (string name, bool serializeIfNull) GetSerializedName(MemberInfo memberInfo)
    {
        // Markers are checked in order: SerializeAttribute, then an AttributeProviderAttribute
        // whose TypeName is "Serialize", then a data member attribute. The first match wins, and
        // only SerializeAttribute can set SerializeIfNull.
        var serialize = memberInfo.GetCustomAttribute<SerializeAttribute>();
        if (serialize != null)
            return (serialize.Name ?? memberInfo.Name, serialize.SerializeIfNull);
        // SingleOrDefault throws InvalidOperationException if a member carries more than one
        // matching AttributeProviderAttribute.
        var attributeProvider = memberInfo.GetCustomAttributes<AttributeProviderAttribute>()
          .SingleOrDefault(a => a.TypeName == "Serialize");
        if (attributeProvider != null)
            return (attributeProvider.PropertyName ?? memberInfo.Name, false);
        var dataMemberAttribute = memberInfo.GetDataMemberAttribute();
        if (dataMemberAttribute != null)
            return (dataMemberAttribute.Name ?? memberInfo.Name, false);
        // default is (null, false), which CreateMemberMap treats as not serialized.
        return default;
    }

    /// <summary>
    /// Serializes the object.
    /// </summary>
    /// <param name="stream">The stream.</param>
    /// <param name="value">The instance.</param>
    /// <param name="type">The type.</param>
    public virtual void WriteObjectMembers(CountingStream stream, object value, Type type)
    {
        // A null object is written as a member count of -1, which ReadObject rejects.
        if (value == null)
        {
            WriteInt16(stream, -1);
            return;
        }
        // Counts only readable members whose value is non-null or marked SerializeIfNull.
        // Value-type members box to non-null and are always included. Each accessor is read here
        // and again in the loop below.
        var serializedFields = GetMemberMap(type).Members.Values.Where(f => f.Accessor.CanGet)
            .Select(f => new MemberPair<MemberDescriptor, object>(f, f.Accessor[value]))
            .Where(p => p.GetMemberValue() != null || p.GetMember().SerializeIfNull)
            .Select(p => p.GetMember()).ToList();
        // The count comes before the members so the reader knows how many name/value pairs follow.
        // For an object with string Name "a" and int Age 5, a little-endian machine writes 00 02,
        // then each length-prefixed name and its value, in the dictionary's enumeration order.
        WriteInt16(stream, (short)serializedFields.Count);
        foreach (var serializedField in serializedFields)
        {
            var propertyValue = serializedField.Accessor[value];
            var fieldName = serializedField.Name;
            Type propertyType = serializedField.SerializedType;
            WriteString(stream, fieldName);
            // Values go through WriteValue with the descriptor's SerializedType, so a nested
            // object recurses into WriteObjectMembers with its own count prefix.
            WriteValue(stream, propertyValue, propertyType);
        }
    }
    #endregion

    #region Deserialize object/values
    /// <summary>
    /// Deserializes the object.
    /// </summary>
    /// <param name="stream">The stream.</param>
    /// <param name="anObject">An object.</param>
    /// <param name="staticType">Type of the static.</param>
    public void ReadObject(CountingStream stream, object anObject, Type staticType)
    {
        // Read as a 16-bit value to match the count written by WriteObjectMembers.
        var objectFields = ReadInt16(stream);
        if (objectFields == -1)
            throw new FormatException("Can't determine fields count");
        // The instance must already exist; ReadMembers only assigns into it.
        ReadMembers(stream, objectFields, anObject, staticType);
    }

    /// <summary>
    /// Members are matched by name, so their order in the stream need not match the map. Members
    /// absent from the stream keep whatever value the instance already had.
    /// </summary>
    public virtual void ReadMembers(CountingStream stream, int objectFieldCount, object objectInstance, Type staticType)
    {
        var memberMap = GetMemberMap(staticType);
        // deserialize each field
        for (var fieldCount = 0; fieldCount < objectFieldCount; fieldCount++)
        {
            // read field name
            var fieldName = ReadString(stream);
            // By default, SkipUnknownMember throws NotSupportedException. An override must consume
            // exactly that member's value bytes, or later names are read from the wrong position.
            if (!memberMap.Members.TryGetValue(fieldName, out var serializedField))
                SkipUnknownMember(stream);
            else
            {
                // deserialize value
                object fieldValue = ReadValue(stream, serializedField.SerializedType);
                // set value
                serializedField.Accessor[objectInstance] = fieldValue;
            }
        }
    }
    #endregion

    #region Generics
    /// <summary>
    /// Every length prefix for byte arrays, strings, Guids and arrays goes through this pair, so
    /// overriding one requires the matching change to the other.
    /// </summary>
    protected virtual void WriteLength(int i, CountingStream stream) => WriteInt32(stream, i);
    protected virtual int ReadLength(CountingStream stream) => ReadInt32(stream);
    /// <summary>
    /// Called when field type is unknown. Must skip it.
    /// </summary>
    protected virtual void SkipUnknownMember(CountingStream stream) => throw new NotSupportedException();

    /// <summary>
    /// Deserializes the value.
    /// </summary>
    protected virtual object ReadValue(CountingStream stream, Type type) => ReadValueCore(stream, type);

    /// <summary>
    /// Mirrors WriteValueCore branch for branch. Both must keep the same order and encodings, or
    /// streams will not round-trip.
    /// </summary>
    private object ReadValueCore(CountingStream stream, Type type)
    {
        if (type == typeof(bool))
            return ReadBool(stream);
        if (type == typeof(short))
            return ReadInt16(stream);
        if (type == typeof(ushort))
            return ReadUInt16(stream);
        if (type == typeof(int))
            return ReadInt32(stream);
        if (type == typeof(uint))
            return ReadUInt32(stream);
        if (type == typeof(long))
            return ReadInt64(stream);
        if (type == typeof(float))
            return ReadSingle(stream);
        if (type == typeof(double))
            return ReadDouble(stream);
        if (type == typeof(decimal))
            return ReadDecimal(stream);
        if (type == typeof(byte[]))
            return ReadByteArray(stream);
        if (type == typeof(string))
            return ReadString(stream);
        if (type == typeof(Guid))
            return ReadGuid(stream);
        if (type.IsArray)
            return ReadArray(stream, type.GetElementType());
        // Reads using the generic argument T, matching the boxed T that WriteObject wrote after
        // the presence byte.
        if (IsNullable(type))
            return ReadNullable(stream, type.GetGenericArguments()[0]);
        if (type.IsEnum)
            return ReadValueCore(stream, Enum.GetUnderlyingType(type));
        if (type == typeof(DateTime))
            return ReadDateTime(stream);
        if (type.IsPrimitive)
            throw new ArgumentException(type.ToString());
        // The object is created through CreateObject so CreateInstance subscribers can supply it,
        // then filled by ReadObject.
        var instance = CreateObject(type);
        ReadObject(stream, instance, type);
        return instance;
    }

    private static bool IsNullable(Type type) => type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>);

    private object CreateObject(Type type)
    {
        // If a subscriber sets InstanceSet, its instance is used as is. Otherwise the type is
        // created by ReflectionExtensions.CreateInstanceOrUninitializedObject, as Deserialize does
        // for the root.
        var args = new CreateInstanceEventArgs(type);
        CreateInstance.Raise(this, args);
        if (args.InstanceSet)
            return args.Instance;
        return ReflectionExtensions.CreateInstanceOrUninitializedObject(type);
    }
    #endregion
}
