namespace GalrozaOne.Tar;

/// <summary>
/// The type flag of a tar header (POSIX ustar), as its byte value.
/// </summary>
public enum TarFileType : byte
{
    RegularFile = (byte)'0',
    HardLink = (byte)'1',
    SymbolicLink = (byte)'2',
    Directory = (byte)'5',
    /// <summary>GNU: the next header's name is held by this entry's content</summary>
    LongName = (byte)'L',
}
