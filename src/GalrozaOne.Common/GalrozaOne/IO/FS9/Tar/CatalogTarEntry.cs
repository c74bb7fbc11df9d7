/*
 * Holds one tar entry's catalog data: its path, the position of its content, whether it is a
 * folder, an optional length and a timestamp, all as plain settable properties.
 */
using GalrozaOne.IO.FS9.Catalog;

namespace GalrozaOne.IO.FS9.Tar;

public class CatalogTarEntry : IEntryCatalogEntry
{
    private EntryPath path;
    private long contentPosition;
    private bool isFolder;
    private ulong? length;
    private long timeStamp;

    public EntryPath Path { get => path; set => path = value; }
    public long ContentPosition { get => contentPosition; set => contentPosition = value; }
    public bool IsFolder { get => isFolder; set => isFolder = value; }

    public ulong? Length { get => length; set => length = value; }

    public long TimeStamp { get => timeStamp; set => timeStamp = value; }
}
