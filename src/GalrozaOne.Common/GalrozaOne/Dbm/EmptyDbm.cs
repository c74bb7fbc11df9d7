using System;
using System.Collections.Generic;

namespace GalrozaOne.Dbm;

/// <summary>
/// Store that keeps nothing: Set and Delete are ignored, TryGet always misses and Enumerate always
/// yields no pairs.
/// </summary>
public class EmptyDbm : IDbm
{
    public int? MaximumKeyLength => null; // Unlimited

    public void Delete(byte[] key)
    {
    }

    public void Dispose()
    {
    }

    public IEnumerable<Tuple<byte[], byte[]>> Enumerate()
    {
        yield break;
    }

    public void Flush()
    {
    }

    public void Reset()
    {
    }

    public void Set(byte[] key, byte[] data, int dataLength)
    {
    }

    public bool TryGet(byte[] key, out byte[] data)
    {
        data = null;
        return false;
    }
}
