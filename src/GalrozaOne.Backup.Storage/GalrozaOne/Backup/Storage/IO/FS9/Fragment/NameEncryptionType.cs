namespace GalrozaOne.Backup.Storage.IO.FS9.Fragment;

/// <summary>
/// How backing names are encrypted.
/// </summary>
public enum NameEncryptionType
{
    /// <summary>
    /// The same name always gives the same backing name; the decrypted name starts with a 2-byte header.
    /// </summary>
    Fixed = 0,

    /// <summary>
    /// Each encryption differs; the 2-byte header is present only when marked.
    /// </summary>
    Random = 1,
}
