namespace GalrozaOne.Backup.Api.Data;

/// <summary>
/// Target type's extensions
/// </summary>
public static class BackupTargetTypeExtensions
{
    /// <summary>
    /// Determines whether the specified type is default.
    /// </summary>
    /// <param name="type">The type.</param>
    /// <returns><c>true</c> if the specified type is default; otherwise, <c>false</c>.</returns>
    public static bool DefaultAcl(this BackupTargetType type) =>
        type is BackupTargetType.VirtualMachine or BackupTargetType.Computer;
}
