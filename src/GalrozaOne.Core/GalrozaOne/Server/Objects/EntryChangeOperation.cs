namespace GalrozaOne.Server.Objects;

/// <summary>
/// Operation on a file or directory
/// </summary>
public enum EntryChangeOperation
{
    /// <summary>
    /// Declaration order fixes the underlying values, CreateFile 0 to Move 3, so inserting a member
    /// shifts every later value of any persisted or serialized int.
    /// </summary>
    CreateFile,
    CreateDirectory,
    Delete,
    Move,
}
