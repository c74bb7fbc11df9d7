/*
 * Bit flags for a stored fragment entry version, combining a type value with independent status
 * bits.
 */
using System;

namespace GalrozaOne.Backup.Storage.IO.FS9.Fragment
{
    [Flags]
    public enum FragmentEntryVersionFlags
    {
        None = 0,
        /// <summary>
        /// IsFile shares the value 0 with None, so a file is recognised by masking with TypeMask
        /// and comparing to 0, not by HasFlag.
        /// </summary>
        IsFile = 0,
        IsUnknown = 1,
        IsFolder = 2,
        IsDeleted = 4,
        /// <summary>
        /// Covers the low three bits: IsUnknown, IsFolder and IsDeleted.
        /// </summary>
        TypeMask = 0x07,
        HasOnlyImmediateParts = 0x08,
        /// <summary>
        /// This was saved properly
        /// </summary>
        IsSealed = 0x10,
        IsPotentiallyCorruptedLegacy = 0x20,
        IsCorrupted = 0x40
    }
}
