using System;
using GalrozaOne.Log;
using GalrozaOne.Log.Descriptors;
using GalrozaOne.Values;

namespace GalrozaOne.IO.FS9.Exceptions;

/// <summary>
/// The entry has no such fork.
/// </summary>
public class FileSystem9ForkNotFoundException : FileSystem9EntryNotFoundException
{
    public FileSystem9ForkNotFoundException(string? message, EntryPath? path = null, Exception? innerException = null)
        : this(message, path, null, innerException)
    {
    }

    public FileSystem9ForkNotFoundException(string? message, EntryPath? path, ValueLog9EventDescriptor<PathValue>? eventDescriptor, Exception? innerException = null)
        : base(message, path, eventDescriptor ?? Event9.FilesystemFileErrorNotFound, innerException)
    {
    }
}
