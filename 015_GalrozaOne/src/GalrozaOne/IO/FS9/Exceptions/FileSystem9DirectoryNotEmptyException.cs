using System;
using GalrozaOne.Log;
using GalrozaOne.Log.Descriptors;
using GalrozaOne.Values;

namespace GalrozaOne.IO.FS9.Exceptions;

/// <summary>
/// The directory to delete is not empty.
/// </summary>
public class FileSystem9DirectoryNotEmptyException : FileSystem9EntryException
{
    public FileSystem9DirectoryNotEmptyException(string? message, EntryPath? path = null, Exception? innerException = null)
        : this(message, path, null, innerException)
    {
    }

    public FileSystem9DirectoryNotEmptyException(string? message, EntryPath? path, ValueLog9EventDescriptor<PathValue>? eventDescriptor, Exception? innerException = null)
        : base(message, path, eventDescriptor ?? Event9.FilesystemFileErrorNotEmpty, innerException)
    {
    }
}
