/*
 * Exception for a missing entry, or its missing parent, protocol or host, derived from the entry
 * exception. All three constructors reach the last one. That one uses FilesystemFileErrorNotFound
 * as the event descriptor when the caller gives null or omits it.
 */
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
    public FileSystem9EntryNotFoundException(string? message, EntryPath? path = null)
        : this(message, path, null, null)
    {
    }

    public FileSystem9EntryNotFoundException(string? message, EntryPath? path, ValueLog9EventDescriptor<PathValue>? eventDescriptor)
        : this(message, path, null, eventDescriptor)
    {
    }

    /// <summary>
    /// The fork and volume not-found exceptions derive from this type. A catch of it also catches
    /// them.
    /// </summary>
    public FileSystem9EntryNotFoundException(string? message, EntryPath? path, Exception? innerException, ValueLog9EventDescriptor<PathValue>? eventDescriptor = null)
        : base(message, path, innerException, eventDescriptor ?? Event9.FilesystemFileErrorNotFound)
    {
    }
}
