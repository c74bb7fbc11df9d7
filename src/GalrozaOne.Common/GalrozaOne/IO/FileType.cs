namespace GalrozaOne.IO;

/// <summary>
/// A type of filesystem entry
/// </summary>
public enum FileType
{
    /// <summary>
    /// Default is 0, so an unset FileType reads as Default; inserting a member renumbers the rest.
    /// </summary>
    Default,
    Computer,
    Server,
    ServersGroup,
    Share,
    Drive,
    Disk,
    Partition,
    Folder,
    File,
    Component,
    Archive,
    System,
    Desktop,
}
