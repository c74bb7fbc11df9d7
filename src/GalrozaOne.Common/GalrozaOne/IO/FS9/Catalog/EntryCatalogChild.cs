/*
 * Pairs an identifier with a data blob. Create derives the identifier as the SHA-1 hash of the
 * name's UTF-8 bytes, while CreateRaw and Read take an identifier as given. Write emits the
 * identifier and then the data, each preceded by its length as a variable-size integer. Read
 * consumes them in the same order and returns null when the first length comes back null.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;
using GalrozaOne.Utility;

namespace GalrozaOne.IO.FS9.Catalog;

public class EntryCatalogChild
{
    private readonly byte[] _id;
    private readonly byte[] _data;

    private EntryCatalogChild(byte[] id, byte[] data)
    {
        _id = id;
        _data = data;
    }

    private EntryCatalogChild(string name, byte[] data)
    {
        _id = MakeID(name);
        _data = data;
    }

    /// <summary>
    /// Gets the sha1 hashed (160 bit).
    /// </summary>
    public byte[] ID => _id;

    public byte[] Data => _data;

    public static EntryCatalogChild CreateRaw(byte[] id, byte[] data) => new(id, data);

    public static EntryCatalogChild Create(string name, byte[] data) => new(name, data);

    /// <summary>
    /// SHA-1 output is always 20 bytes, but raw identifiers may differ in length, so Write records
    /// the length instead of assuming 20.
    /// </summary>
    private static byte[] MakeID(string name) => SHA1.HashData(Encoding.UTF8.GetBytes(name));

    public void Deconstruct(out byte[] id, out byte[] data)
    {
        id = ID;
        data = Data;
    }

    public void Write(Stream output)
    {
        output.WriteVariableSize((ulong)ID.Length);
        output.Write(ID, 0, ID.Length);
        output.WriteVariableSize((ulong)Data.Length);
        output.Write(Data, 0, Data.Length);
    }

    public static EntryCatalogChild Read(Stream input)
    {
        var idLength = input.ReadVariableSizeLong();
        if (idLength == null) return null;
        // Lengths are cast to int. Only the identifier length is checked for null, so once an
        // identifier is read, a data length is assumed to follow.
        var id = input.ReadAllBytes((int)idLength.Value);
        var dataLength = input.ReadVariableSizeLong();
        return new(id, input.ReadAllBytes((int)dataLength.Value));
    }
}
