/*
 * Presents a contiguous window of another ILookupTable and shifts every index by offset without
 * copying any parts.
 */
using System;

internal sealed class PathPartsSlice : ILookupTable
{
    private readonly ILookupTable parts;
    private readonly int offset;
    private readonly int length;

    public PathPartsSlice(ILookupTable parts, int offset = 0, int? length = null)
    {
        if (offset > parts.GetCount())
            throw new ArgumentOutOfRangeException($"Given IPathParts with length {parts.GetCount()} can’t be rooted at {offset}");
        this.parts = parts;
        this.offset = offset;
        // Without a length, the slice runs to the end; for example, 5 parts with offset 2 give a
        // length of 3.
        this.length = length ?? this.parts.GetCount() - this.offset;
        if (GetCount() > this.parts.GetCount())
            throw new ArgumentException("New length can not exceed old length");
    }

    public int GetCount()
    {
        return length;
    }

    public string this[int index]
    {
        get
        {
            if (index < 0 || index >= GetCount())
                throw new ArgumentOutOfRangeException($"Expected index in [0..{GetCount() - 1}], got {index}");
            // Slice index 0 maps to parts[offset], so with offset 2, index 1 reads parts[3].
            return parts[index + offset];
        }
    }
}
