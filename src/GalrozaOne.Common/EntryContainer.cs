/*
 * A main-data WebDAV entry stream that also holds child streams keyed by XML name, and disposes
 * their buffers along with its own.
 */
using GalrozaOne.IO.FS9;
using System;
using System.Collections.Generic;
using System.Xml.Linq;

internal sealed class EntryContainer : WebDavEntryStream
{
    private readonly Dictionary<XName, WebDavEntryStream> Entries = new();

    public EntryContainer(EntryPath Path, DateTime ModificationTime, string? mimeType = null, Type? type = null)
        : base(Path, ModificationTime, EntryForkID.MainData, mimeType, type)
    {   
    }

    /// <summary>
    /// Returns the live dictionary, so callers add or remove children directly.
    /// </summary>
    public Dictionary<XName, WebDavEntryStream> GetChildren()
    {
        return Entries;
    }

    protected override void FinalizeDispose()
    {
        // Each child's buffer is disposed before this container's own buffer.
        foreach (var content in GetChildren().Values)
        {
            content.GetBuffer().Dispose();
        }
        GetBuffer().Dispose();
    }
}
