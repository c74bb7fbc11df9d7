/*
 * Exception for a volume that is missing or not plugged, the most specific not-found exception.
 * The constructors chain to the last one. That one uses FilesystemFileErrorNotFoundVolume instead
 * of the plain not-found descriptor when the caller gives none.
 */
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
    public FileSystem9VolumeNotFoundException(string? message, EntryPath? path = null)
        : this(message, path, null, null)
    {
    }

    public FileSystem9VolumeNotFoundException(string? message, EntryPath? path, ValueLog9EventDescriptor<PathValue>? eventDescriptor)
        : this(message, path, null, eventDescriptor)
    {
    }

    /// <summary>
    /// Since this derives from the entry-not-found exception, a handler for missing entries also
    /// receives missing volumes, with their own log descriptor.
    /// </summary>
    public FileSystem9VolumeNotFoundException(string? message, EntryPath? path, Exception? innerException, ValueLog9EventDescriptor<PathValue>? eventDescriptor = null)
        : base(message, path, innerException, eventDescriptor ?? Event9.FilesystemFileErrorNotFoundVolume)
    {
    }
}
