using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

/// <summary>
/// Useful for buffers
/// </summary>
static class SpanHelper
{
    /// <summary>
    /// Transforms any buffer to a read-only span
    /// </summary>
    /// <typeparam name="TBuffer"></typeparam>
    /// <typeparam name="TElement"></typeparam>
    /// <param name="buffer">The buffer.</param>
    /// <param name="length">The length.</param>
    internal static ReadOnlySpan<TElement> AsReadOnlySpan<TBuffer, TElement>(in TBuffer buffer, int length)
    {
        // Drops the readonly reference so it can be reinterpreted; the span still only reads.
        ref var rBuffer = ref Unsafe.AsRef(in buffer);
        ref var bufferReference = ref Unsafe.As<TBuffer, TElement>(ref rBuffer);
        // length counts TElement items, and nothing checks it against the size of TBuffer.
        return MemoryMarshal.CreateReadOnlySpan(ref bufferReference, length);
    }
}
