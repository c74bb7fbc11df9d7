/*
 * Exception for credentials that do not give access to an entry, derived from the security
 * exception. Its three constructors all chain to the last one. That one logs under
 * FilesystemFileErrorSecurity unless another event descriptor is given, which is the same default
 * as its base.
 */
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
    public FileSystem9AccessException(string? message, EntryPath? path = null)
        : this(message, path, null, null)
    {
    }

    public FileSystem9AccessException(string? message, EntryPath? path, ValueLog9EventDescriptor<PathValue>? eventDescriptor)
        : this(message, path, null, eventDescriptor)
    {
    }

    /// <summary>
    /// A non-null descriptor is resolved here, before the base sees it, so the base's own fallback
    /// is bypassed.
    /// </summary>
    public FileSystem9AccessException(string? message, EntryPath? path, Exception? innerException, ValueLog9EventDescriptor<PathValue>? eventDescriptor = null)
        : base(message, path, innerException, eventDescriptor ?? Event9.FilesystemFileErrorSecurity)
    {
    }
}
