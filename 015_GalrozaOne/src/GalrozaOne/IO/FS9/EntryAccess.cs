namespace GalrozaOne.IO.FS9;

/// <summary>
/// Access mode for an entry
/// </summary>
[Flags]
public enum EntryAccess
{
    None = 0,
    /// <summary>
    /// Bits 64, 128, 512 and 1024 are unused. ReadWrite is 3, so an equality test against Read
    /// misses ReadWrite; test bits instead.
    /// </summary>
    Read = 1,
    Write = 2,
    ReadWrite = Read | Write,
    Truncate = 4,
    Buffer = 8,
    ShareWrite = 16,
    HandleReparsePoint = 32,
    DoNotTrack = 256,
    Directory = 2048,
    NoDeletedEntries = 4096,
    WithoutComponents = 8192,
    NoScheduledForPurgeDeletedEntries = 16384,
    UseChangeTracking = 32768,
    /// <summary>
    /// For stat and stat-like calls only if they support it
    /// </summary>
    LightCache = 65536,
}
