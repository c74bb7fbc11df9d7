/*
 * Gives per-directory name caches and records full names for short-name paths.
 */
using GalrozaOne.IO.FS9;

namespace GalrozaOne.Backup.Storage.IO.FS9.Fragment;

public interface INameCache : IDisposable
{
    IDirectoryNameCache PrepareDirectory(EntryPath directoryName);
    void SetFullName(EntryPath shortNamePath, string fullName);
}
