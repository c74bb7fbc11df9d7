/*
 * Contract with one method, CheckComponent, taking an entry path and an optional boolean.
 */
namespace GalrozaOne.IO.FS9;

public interface IResilientChangeTrackingFileSystem
{
    void CheckComponent(EntryPath sourcePath, bool? value);
}
