namespace GalrozaOne.IO.FS9;

/// <summary>
/// Various checks
/// </summary>
/// <remarks>Flags are checks.</remarks>
[Flags]
public enum FileSystemCheckFlags
{
    /// <summary>
    /// Bits 16 to 128 are free. All is 271 (1+2+4+8+256), so a full check includes migration.
    /// </summary>
    None = 0,
    /// <summary>
    /// Corrupted data is encrypted with the wrong key
    /// </summary>
    Corrupted = 1,
    /// <summary>
    /// Missing data (file or blocks)
    /// </summary>
    Missing = 2,
    /// <summary>
    /// Old (unreferenced) blocks of data
    /// </summary>
    Old = 4,
    /// <summary>
    /// Extraneous versions in directories
    /// </summary>
    Versions = 8,
    /// <summary>
    /// An old version of the file system needs to be updated to the new format
    /// </summary>
    Migrate = 256,
    /// <summary>
    /// All checks
    /// </summary>
    All = Corrupted | Missing | Old | Versions | Migrate,
}
