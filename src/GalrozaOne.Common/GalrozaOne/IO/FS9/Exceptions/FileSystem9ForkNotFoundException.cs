/*
 * Exception for an entry that has no such fork, a kind of entry-not-found exception. The
 * constructors chain to the four-argument one. It defaults to FilesystemFileErrorNotFound, the
 * same descriptor as its base, so only the type tells the cases apart.
 */
using System;
using GalrozaOne.Log;
using GalrozaOne.Log.Descriptors;
using GalrozaOne.Values;

namespace GalrozaOne.IO.FS9.Exceptions;

/// <summary>
/// The entry has no such fork.
/// </summary>
public class FileSystem9ForkNotFoundException : FileSystem9EntryNotFoundException
{
    public FileSystem9ForkNotFoundException(string? message, EntryPath? path = null)
        : this(message, path, null, null)
    {
    }

    public FileSystem9ForkNotFoundException(string? message, EntryPath? path, ValueLog9EventDescriptor<PathValue>? eventDescriptor)
        : this(message, path, null, eventDescriptor)
    {
    }

    /// <summary>
    /// An explicit descriptor is passed through unchanged, and null becomes the not-found
    /// descriptor.
    /// </summary>
    public FileSystem9ForkNotFoundException(string? message, EntryPath? path, Exception? innerException, ValueLog9EventDescriptor<PathValue>? eventDescriptor = null)
        : base(message, path, innerException, eventDescriptor ?? Event9.FilesystemFileErrorNotFound)
    {
    }
}
