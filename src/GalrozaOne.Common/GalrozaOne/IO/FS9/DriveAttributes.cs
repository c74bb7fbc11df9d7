namespace GalrozaOne.IO.FS9;

/// <summary>
/// Attributes that are set for a whole volume
/// </summary>
[Flags]
public enum DriveAttributes
{
    /// <summary>
    /// Powers of two, so values combine, e.g. ReadOnly | Encrypted is 6.
    /// </summary>
    None = 0,
    NotReady = 1,
    ReadOnly = 2,
    Encrypted = 4,
    Unlocked = 8,
    Pluggable = 16,
    IsCDRom = 32,
}
