/*
 * Views a buffer value in place as a read-only span of elements.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

internal sealed class SpanExtensions
{
    internal static ReadOnlySpan<TElement> CreateReadOnlySpan<TBuffer, TElement>(
        in TBuffer buffer,
        int length)
    {
        // length counts TElement items from the buffer's start, not bytes.
        return MemoryMarshal.CreateReadOnlySpan(
            ref Unsafe.As<TBuffer, TElement>(
                ref Unsafe.AsRef(in buffer)),
            length);
    }
}
