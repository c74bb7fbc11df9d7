namespace GalrozaOne.IO.FS9.Component;

/// <summary>
/// About a source file
/// </summary>
public class SnapshotFile
{
    /// <summary>
    /// Fields are readonly and assigned only in the constructor, so an instance never changes after
    /// creation; no property exposes a setter.
    /// </summary>
    private readonly EntryPath _targetPath;
    private readonly EntryPath _logicalPath;
    private readonly bool _createdDuringBackup;

    /// <summary>
    /// Initializes a new instance of the <see cref="SnapshotFile"/> class.
    /// </summary>
    /// <param name="targetPath">The target path in the snapshot.</param>
    /// <param name="logicalPath">The logical path.</param>
    /// <param name="createdDuringBackup">Set to <code>true</code> if file appeared during the backup; so that it will be visible once.</param>
    public SnapshotFile(EntryPath targetPath, EntryPath logicalPath, bool createdDuringBackup = false)
    {
        // Paths are stored as given with no null check, so a null path is kept and returned by the
        // matching property.
        _targetPath = targetPath;
        _logicalPath = logicalPath;
        // Defaults to false when the caller omits it, so only callers that pass true mark the file
        // as created during the backup.
        _createdDuringBackup = createdDuringBackup;
    }

    /// <summary>
    /// Gets the target path.
    /// </summary>
    /// <value>The target path.</value>
    public EntryPath TargetPath => _targetPath;

    /// <summary>
    /// Gets the logical path.
    /// </summary>
    /// <value>The logical path.</value>
    public EntryPath LogicalPath => _logicalPath;

    /// <summary>
    /// Gets a value indicating whether this file has been created during the backup.
    /// </summary>
    /// <value><c>true</c> if this instance is created during backup; otherwise, <c>false</c>.</value>
    public bool CreatedDuringBackup => _createdDuringBackup;
}
