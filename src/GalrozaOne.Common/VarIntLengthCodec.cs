/*
 * Writes and reads lengths as 7-bit groups, lowest first, where a set high bit marks the final
 * byte; the stored value is length plus one.
 */
using System;

/// <summary>
/// Serializer writing lengths as variable-length integers
/// </summary>
internal sealed class VarIntLengthCodec : PooledSerializer
{
    protected override void WriteByteOrderMark(CountingStream stream)
    {
        WriteUInt16(stream, 0xFF00);
    }

    private static void WriteVarInt(ulong value, CountingStream stream)
    {
        while (true)
        {
            var chunk = (byte)(value & 0x7F);
            value >>= 7;
            if (value == 0)
            {
                stream.WriteByte((byte)(chunk | 0x80));
                return;
            }

            stream.WriteByte(chunk);
        }
    }

    protected override void WriteLength(int length, CountingStream stream)
    {
        // For example, 199 becomes 200, written as 0x48 then 0x81. The +1 maps length -1 to a
        // single 0x80 byte.
        WriteVarInt((ulong)(length + 1), stream);
    }

    private static ulong ReadVarInt(CountingStream stream)
    {
        var chunk = stream.ReadByte();
        if (chunk == -1)
            throw new FormatException("Not enough data to read chunk length");
        if ((chunk & 0x80) != 0)
            return (ulong)(chunk & 0x7F);
        // Each continuation byte adds one recursive call, so 0x48 then 0x81 gives 72 | 1 << 7 =
        // 200.
        return (ulong)chunk | ReadVarInt(stream) << 7;
    }

    protected override int ReadLength(CountingStream stream) => (int)ReadVarInt(stream) - 1;
}
