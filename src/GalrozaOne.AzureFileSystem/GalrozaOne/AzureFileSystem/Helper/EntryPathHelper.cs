/*
 * Reads ids from the element at index 2 of an EntryPath; resource ids are handled only for the
 * onedrive protocol, and other protocols throw.
 */
using GalrozaOne.IO.FS9;

namespace GalrozaOne.AzureFileSystem.Helper;

public static class EntryPathHelper
{
    public const char Separator = '⧸';

    public static string GetResourceID(this EntryPath entryPath)
    {
        return entryPath.Protocol switch
        {
            "onedrive" => entryPath[2],
            _ => throw new NotSupportedException("Protocol not handled"),
        };
    }

    public static string GetDriveId(this EntryPath entry)
    {
        var entryKey = entry[2];
        // Keeps the text after the first Separator; with no separator IndexOf gives -1, so the
        // whole key is returned.
        return entryKey.Substring(entryKey.IndexOf(Separator) + 1);
    }
}
