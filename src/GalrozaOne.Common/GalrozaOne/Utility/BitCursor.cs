namespace GalrozaOne.Utility;

/// <summary>
/// Generic bit cursor
/// </summary>
public abstract class BitCursor
{
    private byte _value;
    private int _valueSize;

    /// <summary>
    /// Gets the long number.
    /// </summary>
    /// <param name="bitLength">The bit Length.</param>
    /// <returns></returns>
    public long? Get(int bitLength)
    {
        // An empty buffer pulls one fresh byte; end of input yields null.
        if (_valueSize == 0)
        {
            var nextByte = ReadNextByte();
            if (nextByte == null)
                return null;
            _value = (byte)nextByte;
            _valueSize = 8;
        }

        // Bits are taken most significant first, e.g. value 0b10110000 with 3 bits requested
        // returns 0b101 and leaves 5 bits.
        if (bitLength <= _valueSize)
        {
            _valueSize -= bitLength;
            return (_value >> _valueSize) & byte.MaxValue >> 8 - bitLength;
        }

        // we need to read more

        var part0BitLength = _valueSize;
        // A read spanning bytes splits into the remaining bits plus the rest, shifting the first
        // part up, e.g. 2 bits 0b11 then 3 bits 0b010 give 0b11010.
        var part1BitLength = bitLength - part0BitLength;
        var low = Get(part0BitLength) << part1BitLength;
        var high = Get(part1BitLength);
        // If either part hits end of input the whole read returns null, though bits already
        // consumed stay consumed.
        if (low == null || high == null)
        {
            return null;
        }
        return low | high;
    }

    /// <summary>
    /// Reads the next byte.
    /// </summary>
    /// <returns></returns>
    protected abstract byte? ReadNextByte();

    /// <summary>
    /// Gets the byte.
    /// </summary>
    /// <param name="bitLength">The bit Length.</param>
    /// <returns></returns>
    public byte? GetByte(int bitLength)
    {
        var l = Get(bitLength);
        if (l == null)
            return null;
        return (byte)l;
    }

    /// <summary>
    /// Gets the int.
    /// </summary>
    /// <param name="bitLength">The bit Length.</param>
    /// <returns></returns>
    public int? GetInt(int bitLength)
    {
        var l = Get(bitLength);
        if (l == null)
            return null;
        return (int)l;
    }
}
