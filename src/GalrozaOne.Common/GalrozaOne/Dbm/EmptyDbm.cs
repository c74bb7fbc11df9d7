/*
 * Implements the key-value store interface as a no-op: writes, deletes and flushes are discarded,
 * lookups miss and enumeration yields nothing.
 */
using System;
using System.Collections.Generic;

namespace GalrozaOne.Dbm;

public class EmptyDbm : IDbm
{
    public int? MaximumKeyLength => null; // Unlimited

    public void Delete(ReadOnlySpan<byte> key)
    {
    }

    public void Dispose()
    {
    }

    public IEnumerable<(ReadOnlyMemory<byte> Key, ReadOnlyMemory<byte> Value)> Enumerate()
    {
        yield break;
    }

    public void Flush()
    {
    }

    public void Reset()
    {
    }

    public void Set(ReadOnlySpan<byte> key, ReadOnlySpan<byte> data)
    {
    }

    public bool TryGet(ReadOnlySpan<byte> key, out ReadOnlyMemory<byte> data)
    {
        data = default;
        // Every lookup misses, so callers behave as if nothing was stored.
        return false;
    }
}
