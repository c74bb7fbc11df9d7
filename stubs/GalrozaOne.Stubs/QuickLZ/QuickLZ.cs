// Stand-in for the QuickLZ library's packet codec (not served by a package registry): LZ77
// compression into self-describing packets laid out as QuickLZ level 3 describes them, written here
// from that description (not checked against data written by the real library):
//   header: flags byte (bit 0 compressed, bit 1 long header, bits 2-3 level, bit 6 set), then the
//           packet's total size and the decompressed size as 32-bit little-endian (9-byte header);
//   body:   when compressed, 32-bit little-endian control words, each giving 31 tokens from its low bit
//           up (0 literal byte, 1 back-reference) under a sentinel high bit; when stored, the bytes.
//   back-references (offset back from the current output position, length):
//     1 byte  xxxxxx00                          offset < 64,      length 3
//     2 bytes ... 01                            offset < 16384,   length 3
//     2 bytes offset:10 length-3:4 10           offset < 1024,    length 3..18
//     3 bytes offset:17 length-2:5 11           offset < 131072,  length 3..33
//     4 bytes offset:17 length-3:8 0000011      offset < 131072,  length 3..258
using System.Buffers.Binary;

namespace QuickLZ;

public static class QuickLZ
{
    public const int HeaderLength = 9;
    private const int Level = 3;
    private const int MinMatch = 3;
    private const int MaxMatch = 258;
    private const int MaxOffset = (1 << 17) - 1;
    private const int HashBits = 16;

    /// <summary>Total size of the packet that starts the span (header included).</summary>
    public static int SizeCompressed(ReadOnlySpan<byte> header)
        => (header[0] & 2) != 0 ? BinaryPrimitives.ReadInt32LittleEndian(header[1..]) : header[1];

    /// <summary>Decompressed size of the packet that starts the span.</summary>
    public static int SizeDecompressed(ReadOnlySpan<byte> header)
        => (header[0] & 2) != 0 ? BinaryPrimitives.ReadInt32LittleEndian(header[5..]) : header[2];

    /// <summary>Length of the header of the packet that starts the span.</summary>
    public static int SizeHeader(ReadOnlySpan<byte> header) => (header[0] & 2) != 0 ? HeaderLength : 3;

    /// <summary>Compresses the data into one packet.</summary>
    public static byte[] Compress(ReadOnlySpan<byte> source)
    {
        var output = new byte[HeaderLength + source.Length + source.Length / 31 * 4 + 8 + 4];
        var position = HeaderLength;
        var table = new int[1 << HashBits];
        Array.Fill(table, -1);
        var controlPosition = position;
        position += 4;
        uint control = 0;
        var tokens = 0;
        var i = 0;
        while (i < source.Length)
        {
            if (tokens == 31)
            {
                BinaryPrimitives.WriteUInt32LittleEndian(output.AsSpan(controlPosition), control | 0x8000_0000u);
                controlPosition = position;
                position += 4;
                control = 0;
                tokens = 0;
            }
            var length = 0;
            var offset = 0;
            if (i + MinMatch <= source.Length)
            {
                var hash = Hash(source, i);
                var candidate = table[hash];
                table[hash] = i;
                if (candidate >= 0 && i - candidate <= MaxOffset)
                {
                    var max = Math.Min(MaxMatch, source.Length - i);
                    while (length < max && source[candidate + length] == source[i + length])
                        length++;
                    offset = i - candidate;
                }
            }
            if (length >= MinMatch)
            {
                control |= 1u << tokens;
                position += WriteMatch(output.AsSpan(position), offset, length);
                // Later positions inside the match are indexed too, so following matches can find them.
                for (var j = i + 1; j < i + length && j + MinMatch <= source.Length; j++)
                    table[Hash(source, j)] = j;
                i += length;
            }
            else
                output[position++] = source[i++];
            tokens++;
        }
        BinaryPrimitives.WriteUInt32LittleEndian(output.AsSpan(controlPosition), control | 0x8000_0000u);
        if (position >= HeaderLength + source.Length)
        {
            // Stored: compressing would not make it smaller
            var stored = new byte[HeaderLength + source.Length];
            WriteHeader(stored, false, stored.Length, source.Length);
            source.CopyTo(stored.AsSpan(HeaderLength));
            return stored;
        }
        WriteHeader(output, true, position, source.Length);
        return output[..position];
    }

    /// <summary>Decompresses one packet (header included).</summary>
    public static byte[] Decompress(ReadOnlySpan<byte> packet)
    {
        var headerLength = SizeHeader(packet);
        var total = SizeCompressed(packet);
        var size = SizeDecompressed(packet);
        if (total > packet.Length || total < headerLength || size < 0)
            throw new InvalidDataException("QuickLZ packet is truncated or damaged");
        var body = packet[headerLength..total];
        var output = new byte[size];
        if ((packet[0] & 1) == 0)
        {
            if (body.Length != size)
                throw new InvalidDataException("QuickLZ stored packet has a wrong size");
            body.CopyTo(output);
            return output;
        }
        var source = 0;
        var position = 0;
        uint control = 1;
        try
        {
            while (position < size)
            {
                if (control == 1)
                {
                    control = BinaryPrimitives.ReadUInt32LittleEndian(body[source..]);
                    source += 4;
                }
                var isMatch = (control & 1) != 0;
                control >>= 1;
                if (!isMatch)
                {
                    output[position++] = body[source++];
                    continue;
                }
                int offset, length;
                var b0 = body[source];
                if ((b0 & 3) == 0)
                {
                    offset = b0 >> 2;
                    length = 3;
                    source += 1;
                }
                else if ((b0 & 3) == 1)
                {
                    offset = BinaryPrimitives.ReadUInt16LittleEndian(body[source..]) >> 2;
                    length = 3;
                    source += 2;
                }
                else if ((b0 & 3) == 2)
                {
                    var token = BinaryPrimitives.ReadUInt16LittleEndian(body[source..]);
                    offset = token >> 6;
                    length = ((token >> 2) & 15) + 3;
                    source += 2;
                }
                else if ((b0 & 127) != 3)
                {
                    var token = body[source] | body[source + 1] << 8 | body[source + 2] << 16;
                    offset = token >> 7;
                    length = ((token >> 2) & 31) + 2;
                    source += 3;
                }
                else
                {
                    var token = BinaryPrimitives.ReadUInt32LittleEndian(body[source..]);
                    offset = (int)(token >> 15);
                    length = (int)((token >> 7) & 255) + 3;
                    source += 4;
                }
                if (offset <= 0 || offset > position || position + length > size)
                    throw new InvalidDataException("QuickLZ packet has a reference out of range");
                // Byte by byte: a reference may overlap what it writes
                for (var k = 0; k < length; k++, position++)
                    output[position] = output[position - offset];
            }
        }
        catch (ArgumentOutOfRangeException e)
        {
            throw new InvalidDataException("QuickLZ packet is truncated", e);
        }
        catch (IndexOutOfRangeException e)
        {
            throw new InvalidDataException("QuickLZ packet is truncated", e);
        }
        return output;
    }

    private static int WriteMatch(Span<byte> target, int offset, int length)
    {
        if (length == 3 && offset < 64)
        {
            target[0] = (byte)(offset << 2);
            return 1;
        }
        if (length == 3 && offset < 16384)
        {
            BinaryPrimitives.WriteUInt16LittleEndian(target, (ushort)(offset << 2 | 1));
            return 2;
        }
        if (length <= 18 && offset < 1024)
        {
            BinaryPrimitives.WriteUInt16LittleEndian(target, (ushort)(offset << 6 | (length - 3) << 2 | 2));
            return 2;
        }
        if (length <= 33)
        {
            var token = offset << 7 | (length - 2) << 2 | 3;
            target[0] = (byte)token;
            target[1] = (byte)(token >> 8);
            target[2] = (byte)(token >> 16);
            return 3;
        }
        BinaryPrimitives.WriteUInt32LittleEndian(target, (uint)offset << 15 | (uint)(length - 3) << 7 | 3);
        return 4;
    }

    private static void WriteHeader(Span<byte> target, bool compressed, int total, int size)
    {
        target[0] = (byte)((compressed ? 1 : 0) | 2 | Level << 2 | 1 << 6);
        BinaryPrimitives.WriteInt32LittleEndian(target[1..], total);
        BinaryPrimitives.WriteInt32LittleEndian(target[5..], size);
    }

    private static int Hash(ReadOnlySpan<byte> data, int i)
        => (int)(((uint)(data[i] | data[i + 1] << 8 | data[i + 2] << 16) * 2654435761u) >> (32 - HashBits));
}
