/*
 * Exposes one string as a lookup table with exactly one entry, at index 0.
 */
using System;
using System.Runtime.CompilerServices;

/// <summary>
/// Lookup table holding a single text
/// </summary>
sealed class IndexedText : ILookupTable
{
    private readonly string _khz;

    public IndexedText(string text)
    {
        _khz = text;
    }

    public int GetCount() => 1;

    [IndexerName("khz")]
    public string this[int index]
    {
        get
        {
            // Any other index, negatives included, throws ArgumentOutOfRangeException; index 0
            // returns the constructor's text.
            return index != 0
                ? throw new ArgumentOutOfRangeException()
                : _khz;
        }
    }
}
