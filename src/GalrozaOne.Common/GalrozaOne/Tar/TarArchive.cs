using System.Text;

namespace GalrozaOne.Tar;

/// <summary>
/// Reads and writes the headers of a POSIX (ustar) tar archive; names longer than 100 bytes use the
/// GNU long name entry. Contents are written and read by the caller, between the headers, padded to
/// <see cref="BlockSize"/>.
/// </summary>
public class TarArchive
{
    private const int NameLength = 100;

    /// <summary>Size of a tar block: headers, and contents padded to it</summary>
    public int BlockSize => 512;

    /// <summary>
    /// Reads the headers of the archive from the current position of the stream, up to its end block
    /// (or the end of the stream).
    /// </summary>
    /// <returns>Each header, with the position of its first content byte</returns>
    public IEnumerable<(TarHeader Header, long Position)> EnumerateHeaders(Stream stream)
    {
        var block = new byte[BlockSize];
        long position = stream.CanSeek ? stream.Position : 0;
        string? longName = null;
        while (true)
        {
            if (!ReadBlock(stream, block))
                yield break;
            position += BlockSize;
            if (block.All(b => b == 0))
                yield break;
            if (!VerifyChecksum(block))
                throw new InvalidDataException($"Tar header checksum mismatch at {position - BlockSize}");
            var header = new TarHeader
            {
                FileName = ReadString(block, 0, NameLength),
                FileMode = (TarFileMode)ReadOctal(block, 100, 8),
                FileLength = ReadOctal(block, 124, 12),
                TimeStamp = ReadOctal(block, 136, 12),
                FileType = block[156] == 0 ? TarFileType.RegularFile : (TarFileType)block[156],
            };
            var prefix = ReadString(block, 345, 155);
            if (prefix.Length > 0 && Encoding.ASCII.GetString(block, 257, 5) == "ustar")
                header.FileName = prefix + "/" + header.FileName;
            var contentPosition = position;
            var paddedLength = (header.FileLength + BlockSize - 1) / BlockSize * BlockSize;
            if (header.FileType == TarFileType.LongName)
            {
                var nameBytes = new byte[paddedLength];
                if (!ReadExactly(stream, nameBytes, nameBytes.Length))
                    yield break;
                position += paddedLength;
                longName = ReadString(nameBytes, 0, (int)header.FileLength);
                continue;
            }
            if (longName != null)
            {
                header.FileName = longName;
                longName = null;
            }
            yield return (header, contentPosition);
            Skip(stream, contentPosition + paddedLength, paddedLength);
            position = contentPosition + paddedLength;
        }
    }

    /// <summary>
    /// Writes the header at the current position of the stream; the content (<see cref="TarHeader.FileLength"/>
    /// bytes, then padding to a block) must follow.
    /// </summary>
    public void WriteHeader(Stream stream, TarHeader header)
    {
        var name = header.FileName;
        if (header.FileType == TarFileType.Directory && !name.EndsWith('/'))
            name += "/";
        var nameBytes = Encoding.UTF8.GetBytes(name);
        if (nameBytes.Length > NameLength)
        {
            // GNU long name: an entry named "././@LongLink" holds the name as its content
            var longNameHeader = new TarHeader
            {
                FileName = "././@LongLink", FileType = TarFileType.LongName, FileMode = TarFileMode.File,
                FileLength = nameBytes.Length + 1, TimeStamp = header.TimeStamp,
            };
            stream.Write(CreateBlock(longNameHeader, Encoding.ASCII.GetBytes(longNameHeader.FileName)));
            var content = new byte[(nameBytes.Length + 1 + BlockSize - 1) / BlockSize * BlockSize];
            nameBytes.CopyTo(content, 0);
            stream.Write(content);
            nameBytes = nameBytes.Take(NameLength).ToArray();
        }
        stream.Write(CreateBlock(header, nameBytes));
    }

    /// <summary>
    /// Writes the end of the archive (two empty blocks).
    /// </summary>
    public void WriteEnd(Stream stream)
    {
        stream.Write(new byte[BlockSize * 2]);
    }

    private byte[] CreateBlock(TarHeader header, byte[] nameBytes)
    {
        var block = new byte[BlockSize];
        nameBytes.CopyTo(block, 0);
        WriteOctal(block, 100, 8, (long)header.FileMode);
        WriteOctal(block, 108, 8, 0);
        WriteOctal(block, 116, 8, 0);
        WriteOctal(block, 124, 12, header.FileType == TarFileType.Directory ? 0 : header.FileLength);
        WriteOctal(block, 136, 12, header.TimeStamp);
        block[156] = (byte)header.FileType;
        Encoding.ASCII.GetBytes("ustar\0").CopyTo(block, 257);
        Encoding.ASCII.GetBytes("00").CopyTo(block, 263);
        // checksum: computed with its own field as spaces
        for (var i = 148; i < 156; i++)
            block[i] = (byte)' ';
        var checksum = block.Sum(b => (long)b);
        WriteOctal(block, 148, 7, checksum);
        block[155] = (byte)' ';
        return block;
    }

    private static bool VerifyChecksum(byte[] block)
    {
        long sum = 0;
        for (var i = 0; i < block.Length; i++)
            sum += i is >= 148 and < 156 ? (byte)' ' : block[i];
        return sum == ReadOctal(block, 148, 8);
    }

    private static void WriteOctal(byte[] block, int offset, int length, long value)
    {
        // length - 1 digits, then NUL
        var digits = System.Convert.ToString(value, 8).PadLeft(length - 1, '0');
        Encoding.ASCII.GetBytes(digits).CopyTo(block, offset);
        block[offset + length - 1] = 0;
    }

    private static long ReadOctal(byte[] block, int offset, int length)
    {
        long value = 0;
        for (var i = offset; i < offset + length; i++)
        {
            var c = block[i];
            if (c == 0 || c == (byte)' ')
            {
                if (value != 0)
                    break;
                continue;
            }
            value = value * 8 + (c - (byte)'0');
        }
        return value;
    }

    private static string ReadString(byte[] bytes, int offset, int length)
    {
        var end = Array.IndexOf(bytes, (byte)0, offset, length);
        return Encoding.UTF8.GetString(bytes, offset, (end < 0 ? offset + length : end) - offset);
    }

    private bool ReadBlock(Stream stream, byte[] block) => ReadExactly(stream, block, BlockSize);

    private static bool ReadExactly(Stream stream, byte[] buffer, int count)
    {
        var read = 0;
        while (read < count)
        {
            var n = stream.Read(buffer, read, count - read);
            if (n <= 0)
                return false;
            read += n;
        }
        return true;
    }

    private static void Skip(Stream stream, long targetPosition, long length)
    {
        if (stream.CanSeek)
        {
            stream.Position = targetPosition;
            return;
        }
        // a forward-only stream is read past the content
        var buffer = new byte[Math.Min(length, 1 << 16)];
        while (length > 0)
        {
            var n = stream.Read(buffer, 0, (int)Math.Min(buffer.Length, length));
            if (n <= 0)
                return;
            length -= n;
        }
    }
}
