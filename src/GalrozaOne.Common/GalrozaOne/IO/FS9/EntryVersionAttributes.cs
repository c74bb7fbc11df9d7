namespace GalrozaOne.IO.FS9;

/// <summary>
/// Attribuets
/// </summary>
/// <seealso cref="System.IO.FileAttributes"/>
/// <remarks>Some flags are ignored on .NET Core</remarks>
[Flags]
public enum EntryVersionAttributes
{
    /// <summary>
    /// Each value is the matching System.IO.FileAttributes bit, so casting between the two types
    /// keeps meaning; FileAttributes bits not listed here, such as Directory, have no name. All is
    /// 18983 (1+2+4+32+512+2048+16384) and leaves out NotContentIndexed, so masking with All drops
    /// it.
    /// </summary>
    None = 0,
    /// <summary>
    /// No attribute set
    /// </summary>
    Normal = None,
    /// <summary>
    /// Read-only attribute
    /// </summary>
    ReadOnly = (int)global::System.IO.FileAttributes.ReadOnly,
    /// <summary>
    /// Hidden attribute; this attribute might not be implemented
    /// </summary>
    Hidden = (int)global::System.IO.FileAttributes.Hidden,
    /// <summary>
    /// System attribute; this attribute might not be implemented
    /// </summary>
    System = (int)global::System.IO.FileAttributes.System,
    /// <summary>
    /// Archive attribute
    /// </summary>
    Archive = (int)global::System.IO.FileAttributes.Archive,
    /// <summary>
    /// Sparse attribute; this attribute might not be implemented
    /// </summary>
    Sparse = (int)global::System.IO.FileAttributes.SparseFile,
    /// <summary>
    /// Compress attribute; this attribute might not be implemented
    /// </summary>
    Compressed = (int)global::System.IO.FileAttributes.Compressed,
    /// <summary>
    /// Encrypt attribute; this attribute might not be implemented
    /// </summary>
    Encrypted = (int)global::System.IO.FileAttributes.Encrypted,
    /// <summary>
    /// Not indexed attribute for search; this attribute might not be implemented
    /// </summary>
    NotContentIndexed = (int)global::System.IO.FileAttributes.NotContentIndexed,
    /// <summary>
    /// All known attributes, except the content indexing one
    /// </summary>
    All = ReadOnly | Hidden | System | Archive | Sparse | Compressed | Encrypted,
    /// <summary>
    /// Hint that the content does not change once written; no file attribute, never stored with the version
    /// </summary>
    Invariant = 0x40000000,
}
