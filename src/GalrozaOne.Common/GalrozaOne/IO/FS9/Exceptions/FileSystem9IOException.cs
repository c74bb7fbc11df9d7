/*
 * Exception for a failed I/O operation, derived directly from the file system exception. Its
 * constructors chain down to the full one. That one uses FilesystemFileErrorTechnicalIo as the
 * event descriptor unless the caller supplies one.
 */
using System;
using GalrozaOne.Log;
using GalrozaOne.Log.Descriptors;
using GalrozaOne.Values;

namespace GalrozaOne.IO.FS9.Exceptions;

/// <summary>
/// An I/O operation failed.
/// </summary>
public class FileSystem9IOException : FileSystem9Exception
{
    public FileSystem9IOException(string? message, EntryPath? path = null)
        : this(message, path, null, null)
    {
    }

    public FileSystem9IOException(string? message, EntryPath? path, ValueLog9EventDescriptor<PathValue>? eventDescriptor)
        : this(message, path, null, eventDescriptor)
    {
    }

    /// <summary>
    /// The inner exception is null when this is reached from the two shorter overloads.
    /// </summary>
    public FileSystem9IOException(string? message, EntryPath? path, Exception? innerException, ValueLog9EventDescriptor<PathValue>? eventDescriptor = null)
        : base(message, path, innerException, eventDescriptor ?? Event9.FilesystemFileErrorTechnicalIo)
    {
    }
}
