namespace GalrozaOne.IO.FS9;

/// <summary>
/// Access mode for an entry
/// </summary>
[Flags]
public enum EntryAccess : long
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
    Create = 64,
    Delete = 128,
    Exists = 512,
    Enumerate = 1024,
    EnumerateDirectories = 1L << 17,
    Traverse = 1L << 18,
    Fragment = 1L << 19,
    RemoveFragments = 1L << 20,
    Metadata = 1L << 21,
    DisplayInformation = 1L << 22,
    Configuration = 1L << 23,
    GetSecurity = 1L << 24,
    SetSecurity = 1L << 25,
    Lock = 1L << 26,
    Overwrite = 1L << 27,
    Preload = 1L << 28,
    Register = 1L << 29,
    Reset = 1L << 30,
    NoHistory = 1L << 31,
    SkipHidden = 1L << 32,
    /// <summary>Only the access rights of the entry are read</summary>
    Access = 1L << 33,
    // names that other callers use for the same access
    Data = Read,
    ReadData = Read,
    Open = Read,
    DataWrite = Write,
    List = Enumerate,
    NoTracking = DoNotTrack,
    CreateAndWrite = Create | Write,
    FullControl = ReadWrite | Create | Delete | GetSecurity | SetSecurity,
}
