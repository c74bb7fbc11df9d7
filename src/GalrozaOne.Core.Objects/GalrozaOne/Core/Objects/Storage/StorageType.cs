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
    /// <summary>Storage in a file system, locked by application support and client object.</summary>
    Filesystem,
    /// <summary>Incremental journal storage, locked by application support.</summary>
    IncrementalJournal,
    /// <summary>Remote storage: keep-alive only, no lock refresh.</summary>
    Remote,
    /// <summary>Storage on its own server (StorageDescriptor9.Server).</summary>
    Server,
    Url,
}
