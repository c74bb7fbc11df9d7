/// <summary>
/// Returns the base EntryPath cast to OneDriveEntry, which throws for other types.
/// </summary>
internal sealed class OneDriveStream : GalrozaOne.IO.FS9.EntryStream
{
    public GalrozaOne.Azure.IO.FS9.OneDriveEntry GetEntry()
    {
        return (GalrozaOne.Azure.IO.FS9.OneDriveEntry)base.EntryPath;
    }
}
