using System;
using GalrozaOne.Log;
using GalrozaOne.Log.Descriptors;
using GalrozaOne.Values;

namespace GalrozaOne.IO.FS9.Exceptions;

/// <summary>
/// The volume does not exist or is not plugged.
/// </summary>
public class FileSystem9VolumeNotFoundException : FileSystem9EntryNotFoundException
{
    public FileSystem9VolumeNotFoundException(string? message, EntryPath? path = null, Exception? innerException = null)
        : this(message, path, null, innerException)
    {
    }

    public FileSystem9VolumeNotFoundException(string? message, EntryPath? path, ValueLog9EventDescriptor<PathValue>? eventDescriptor, Exception? innerException = null)
        : base(message, path, eventDescriptor ?? Event9.FilesystemFileErrorNotFoundVolume, innerException)
    {
    }
}
