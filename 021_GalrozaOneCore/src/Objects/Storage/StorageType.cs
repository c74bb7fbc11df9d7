namespace GalrozaOne.Core.Objects.Storage;

/// <summary>
/// No explicit values: Online is 0, and inserting a member shifts every value after it.
/// </summary>
public enum StorageType
{
    Online,
    OnBox,
    LocalReplication,
    DiskFirstBackup,
    ServerExtraction,
}
