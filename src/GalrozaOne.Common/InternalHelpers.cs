/*
 * Holds the helpers behind the binary format. Pair2 is an immutable two-value holder with value
 * equality. PooledSerializer extends FastBinarySerializer so that each value is written first into
 * a per-thread pooled 32 KiB buffer and then copied out behind a length prefix; on read, that
 * prefix is checked against the bytes actually consumed. EmptyIndexedCollection is a lookup table
 * with no entries.
 */
using System;
using System.Collections.Generic;
using System.IO;

internal sealed class Pair2<TFirst, TSecond> {
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly TFirst _first;
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly TSecond _second;
    [System.Diagnostics.DebuggerHidden]
    public Pair2(TFirst first, TSecond second) {
        _first = first;
        _second = second;
    }
    public TFirst GetFirst() {
        return _first;
    }
    public TSecond GetSecond() {
        return _second;
    }
    [System.Diagnostics.DebuggerHidden]
    public override bool Equals(object obj) {
        Pair2<TFirst, TSecond> other = obj as Pair2<TFirst, TSecond>;
        // No == operator is defined for Pair2, so this is a reference check. A null or differently
        // typed obj leaves other null and falls through to false.
        if (this == other) {
            return true;
        }
        if (other != null && EqualityComparer<TFirst>.Default.Equals(_first, other._first)) {
            return EqualityComparer<TSecond>.Default.Equals(_second, other._second);
        }
        return false;
    }
    [System.Diagnostics.DebuggerHidden]
    public override int GetHashCode() {
        // The first hash is multiplied before the second is added, so swapping the two values
        // changes the result. Overflow wraps in the default unchecked context.
        int hash = (1654108693 + EqualityComparer<TFirst>.Default.GetHashCode(_first)) * -1521134295;
        return hash + EqualityComparer<TSecond>.Default.GetHashCode(_second);
    }
    [System.Diagnostics.DebuggerHidden]
    public override string ToString() {
        TFirst first = _first;
        TSecond second = _second;
        string firstText = first != null ? first.ToString() : null;
        string secondText = second != null ? second.ToString() : null;
        return string.Format(null, "{{ method = {0}, p = {1} }}", new object[] { firstText, secondText });
    }
}
internal class PooledSerializer : FastBinarySerializer {
    [ThreadStatic]
    private static int _poolIndex;
    [ThreadStatic]
    private static IList<byte[]> _bufferPool;
    public override void WriteObjectMembers(CountingStream stream, object value, Type type) {
        // A null value gets no marker before its members.
        if (value != null) {
            WriteByteOrderMark(stream);
        }
        base.WriteObjectMembers(stream, value, type);
    }
    protected virtual void WriteByteOrderMark(CountingStream stream) {
        WriteUInt16(stream, 65279);
    }
    private static byte[] AcquireBuffer() {
        if (_bufferPool == null) {
            _bufferPool = new List<byte[]>();
        }
        // When the nesting goes deeper than any earlier call on this thread, one more 32 KiB
        // buffer is added.
        if (_poolIndex >= _bufferPool.Count) {
            _bufferPool.Add(new byte[GalrozaOne.Utility.UnitsUtility.KiB(32)]);
        }
        return _bufferPool[_poolIndex++];
    }
    private static void ReleaseBuffer(byte[] buffer) {
        // Buffers must be released in reverse order of acquisition. Releasing out of order throws.
        _poolIndex--;
        if (buffer != _bufferPool[_poolIndex]) {
            throw new GalrozaOne.Exceptions.MisconceptionException((GalrozaOne.Exceptions.ExceptionCode)"E0056");
        }
    }
    /// <summary>
    /// For these three types no length prefix is written or read, so writer and reader both rely on
    /// this same list.
    /// </summary>
    private static bool HasIntrinsicLength(Type type) {
        if (type == typeof(byte[])) {
            return true;
        }
        if (type == typeof(string)) {
            return true;
        }
        if (type == typeof(Guid)) {
            return true;
        }
        return false;
    }
    protected void WriteBuffered(byte[] buffer, MemoryStream memoryStream, CountingStream stream, object value, Type type) {
        CountingStream bufferWriter = new CountingStream(memoryStream);
        base.WriteValue(bufferWriter, value, type);
        // The memory stream starts at 0, so Position is the byte count. For example, a value
        // taking 10 bytes writes the prefix 10, then copies 10 bytes.
        int length = (int)memoryStream.Position;
        if (!HasIntrinsicLength(type)) {
            WriteLength(length, stream);
        }
        // GetBuffer may return an array larger than the data, which is why only length bytes are
        // copied.
        stream.Write(buffer ?? memoryStream.GetBuffer(), 0, length);
    }
    protected override void WriteValue(CountingStream stream, object value, Type type) {
        byte[] pooledBuffer = AcquireBuffer();
        try {
            using (MemoryStream memoryStream = new MemoryStream(pooledBuffer)) {
                WriteBuffered(pooledBuffer, memoryStream, stream, value, type);
            }
        } catch (NotSupportedException) {
            using (MemoryStream memoryStream = new MemoryStream()) {
                WriteBuffered(null, memoryStream, stream, value, type);
            }
        } finally {
            // Runs on the fallback path too, which keeps the per-thread index balanced.
            ReleaseBuffer(pooledBuffer);
        }
    }
    protected override object ReadValue(CountingStream stream, Type type) {
        long? size = null;
        if (!HasIntrinsicLength(type)) {
            size = ReadLength(stream);
        }
        long start = stream.GetPosition();
        object content = base.ReadValue(stream, type);
        long realSize = stream.GetPosition() - start;
        // This check applies only to length-prefixed types.
        if (size.HasValue && realSize != size.Value) {
            throw new FormatException($"Read data size ({realSize}) does not match declared size ({size})");
        }
        return content;
    }
    public override void ReadMembers(CountingStream stream, int count, object value, Type type) {
        // The count argument is ignored, and the 16-bit count stored in the stream is used
        // instead.
        short memberCount = ReadInt16(stream);
        base.ReadMembers(stream, memberCount, value, type);
    }
    protected override void SkipUnknownMember(CountingStream stream) {
        int length = ReadLength(stream);
        if (length > 0) {
            // Skips the unknown member in chunks of at most 4096 bytes, stopping early if the
            // stream ends.
            byte[] skipped = new byte[Math.Min(length, 4096)];
            int remaining = length;
            while (remaining > 0) {
                int read = stream.Read(skipped, 0, Math.Min(remaining, skipped.Length));
                if (read <= 0) {
                    break;
                }
                remaining -= read;
            }
        }
    }
}
internal sealed class EmptyIndexedCollection : ILookupTable {
    public int GetCount() {
        return 0;
    }
    public string this[int index] {
        get {
            throw new ArgumentOutOfRangeException();
        }
    }
}
