/*
 * Defines a combinable bit-flag set of extra entry attributes.
 */
using System;
using FileAttributes = System.IO.FileAttributes;

namespace GalrozaOne.IO.FS9;

[Flags]
public enum ExtendedEntryAttributes
{
    /// <summary>
    /// Occupies the single bit 0x10, so bitwise OR combines it with other flags.
    /// </summary>
    Immutable = 0x0010
}
