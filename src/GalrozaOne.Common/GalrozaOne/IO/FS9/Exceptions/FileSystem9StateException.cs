/*
 * Exception for a file system whose state does not allow the operation, derived directly from the
 * file system exception. The constructors chain to the last one. That one falls back to
 * FilesystemFileErrorTechnical, the same descriptor the entry exception uses.
 */
using System;
using GalrozaOne.Log;
using GalrozaOne.Log.Descriptors;
using GalrozaOne.Values;

namespace GalrozaOne.IO.FS9.Exceptions;

/// <summary>
/// The file system is not in a state that allows the operation.
/// </summary>
public class FileSystem9StateException : FileSystem9Exception
{
    public FileSystem9StateException(string? message, EntryPath? path = null)
        : this(message, path, null, null)
    {
    }

    public FileSystem9StateException(string? message, EntryPath? path, ValueLog9EventDescriptor<PathValue>? eventDescriptor)
        : this(message, path, null, eventDescriptor)
    {
    }

    /// <summary>
    /// The path may be null when the failing state is not tied to one entry.
    /// </summary>
    public FileSystem9StateException(string? message, EntryPath? path, Exception? innerException, ValueLog9EventDescriptor<PathValue>? eventDescriptor = null)
        : base(message, path, innerException, eventDescriptor ?? Event9.FilesystemFileErrorTechnical)
    {
    }
}
