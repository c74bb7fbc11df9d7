using System;
using GalrozaOne.Log;
using GalrozaOne.Log.Descriptors;
using GalrozaOne.Values;

namespace GalrozaOne.IO.FS9.Exceptions;

/// <summary>
/// The credentials do not give access to the entry.
/// </summary>
public class FileSystem9AccessException : FileSystem9SecurityException
{
    public FileSystem9AccessException(string? message, EntryPath? path = null, Exception? innerException = null)
        : this(message, path, null, innerException)
    {
    }

    public FileSystem9AccessException(string? message, EntryPath? path, ValueLog9EventDescriptor<PathValue>? eventDescriptor, Exception? innerException = null)
        : base(message, path, eventDescriptor ?? Event9.FilesystemFileErrorSecurity, innerException)
    {
    }
}
