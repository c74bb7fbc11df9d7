using System;
using GalrozaOne.Log;
using GalrozaOne.Log.Descriptors;
using GalrozaOne.Values;

namespace GalrozaOne.IO.FS9.Exceptions;

/// <summary>
/// The entry (or its parent, protocol or host) does not exist.
/// </summary>
public class FileSystem9EntryNotFoundException : FileSystem9EntryException
{
    public FileSystem9EntryNotFoundException(string? message, EntryPath? path = null, Exception? innerException = null)
        : this(message, path, null, innerException)
    {
    }

    public FileSystem9EntryNotFoundException(string? message, EntryPath? path, ValueLog9EventDescriptor<PathValue>? eventDescriptor, Exception? innerException = null)
        : base(message, path, eventDescriptor ?? Event9.FilesystemFileErrorNotFound, innerException)
    {
    }
}
