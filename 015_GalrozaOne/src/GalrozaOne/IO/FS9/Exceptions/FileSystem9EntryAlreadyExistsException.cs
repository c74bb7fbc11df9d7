using System;
using GalrozaOne.Log;
using GalrozaOne.Log.Descriptors;
using GalrozaOne.Values;

namespace GalrozaOne.IO.FS9.Exceptions;

/// <summary>
/// The entry to create already exists.
/// </summary>
public class FileSystem9EntryAlreadyExistsException : FileSystem9EntryException
{
    public FileSystem9EntryAlreadyExistsException(string? message, EntryPath? path = null, Exception? innerException = null)
        : this(message, path, null, innerException)
    {
    }

    public FileSystem9EntryAlreadyExistsException(string? message, EntryPath? path, ValueLog9EventDescriptor<PathValue>? eventDescriptor, Exception? innerException = null)
        : base(message, path, eventDescriptor ?? Event9.FilesystemFileErrorAlreadyExists, innerException)
    {
    }
}
