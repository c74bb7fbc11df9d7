using System;
using GalrozaOne.Log;
using GalrozaOne.Log.Descriptors;
using GalrozaOne.Values;

namespace GalrozaOne.IO.FS9.Exceptions;

/// <summary>
/// An operation on an entry failed.
/// </summary>
public class FileSystem9EntryException : FileSystem9Exception
{
    public FileSystem9EntryException(string? message, EntryPath? path = null, Exception? innerException = null)
        : this(message, path, null, innerException)
    {
    }

    public FileSystem9EntryException(string? message, EntryPath? path, ValueLog9EventDescriptor<PathValue>? eventDescriptor, Exception? innerException = null)
        : base(message, path, eventDescriptor ?? Event9.FilesystemFileErrorTechnical, innerException)
    {
    }
}
