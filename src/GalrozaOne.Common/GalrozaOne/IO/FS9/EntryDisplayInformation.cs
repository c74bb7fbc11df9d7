namespace GalrozaOne.IO.FS9;

/// <summary>
/// How an entry is shown: its display name and an icon (bitmap bytes and their MIME type).
/// </summary>
public class EntryDisplayInformation
{
    public EntryDisplayInformation(string? displayName, byte[]? bitmapData, string? bitmapMimeType = null)
    {
        DisplayName = displayName;
        BitmapData = bitmapData;
        BitmapMimeType = bitmapMimeType;
    }

    public string? DisplayName { get; }

    public byte[]? BitmapData { get; }

    public string? BitmapMimeType { get; }
}
