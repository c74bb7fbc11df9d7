/*
 * Exception for an entry that another process holds, derived from the entry exception. The short
 * constructors supply nulls and defer to the full one. That one picks
 * FilesystemFileErrorSharingViolation as the event descriptor when none is passed.
 */
using System;
using GalrozaOne.Log;
using GalrozaOne.Log.Descriptors;
using GalrozaOne.Values;

namespace GalrozaOne.IO.FS9.Exceptions;

/// <summary>
/// The entry is in use by another process.
/// </summary>
public class FileSystem9SharingViolationException : FileSystem9EntryException
{
    public FileSystem9SharingViolationException(string? message, EntryPath? path = null)
        : this(message, path, null, null)
    {
    }

    public FileSystem9SharingViolationException(string? message, EntryPath? path, ValueLog9EventDescriptor<PathValue>? eventDescriptor)
        : this(message, path, null, eventDescriptor)
    {
    }

    /// <summary>
    /// The entry exception's technical default is replaced here by the sharing-violation descriptor
    /// before the base call.
    /// </summary>
    public FileSystem9SharingViolationException(string? message, EntryPath? path, Exception? innerException, ValueLog9EventDescriptor<PathValue>? eventDescriptor = null)
        : base(message, path, innerException, eventDescriptor ?? Event9.FilesystemFileErrorSharingViolation)
    {
    }
}
