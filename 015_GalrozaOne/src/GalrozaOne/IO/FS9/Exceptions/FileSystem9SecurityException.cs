using System;
using GalrozaOne.Log;
using GalrozaOne.Log.Descriptors;
using GalrozaOne.Values;

namespace GalrozaOne.IO.FS9.Exceptions;

/// <summary>
/// Access to the entry is denied.
/// </summary>
public class FileSystem9SecurityException : FileSystem9Exception
{
    public FileSystem9SecurityException(string? message, EntryPath? path = null, Exception? innerException = null)
        : this(message, path, null, innerException)
    {
    }

    public FileSystem9SecurityException(string? message, EntryPath? path, ValueLog9EventDescriptor<PathValue>? eventDescriptor, Exception? innerException = null)
        : base(message, path, eventDescriptor ?? Event9.FilesystemFileErrorSecurity, innerException)
    {
    }
}
