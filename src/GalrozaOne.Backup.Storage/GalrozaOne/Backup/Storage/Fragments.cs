/*
 * String constants naming the storage, files, fragments and purge folders, the data file, and the
 * version link prefix.
 */
namespace GalrozaOne.Backup.Storage;

public static class Fragments
{
    public const string StorageFolderName = "storage";
    public const string FilesFolderName = "files";
    public const string FragmentsFolderName = "fragments";
    public const string PurgeFolderName = "purge";
    public const string DataFileName = "data";
    public const string LinkPrefix = "version-";
}
