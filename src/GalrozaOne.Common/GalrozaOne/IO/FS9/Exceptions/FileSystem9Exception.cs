using System;
using GalrozaOne.Exceptions;
using GalrozaOne.Log;
using GalrozaOne.Log.Descriptors;
using GalrozaOne.Utility;
using GalrozaOne.Values;
using JetBrains.Annotations;

namespace GalrozaOne.IO.FS9.Exceptions;

/// <summary>Generic FileSystem9 exception.</summary>
public class FileSystem9Exception : Exception, ILog9Exception
{
    private readonly ValueLog9EventDescriptor<PathValue> eventDescriptor;

    /// <summary>Regular data key</summary>
    public const string RegularExceptionData = "Regular";

    /// <summary>Path to which the exception relates</summary>
    private EntryPath? entryPath;

    /// <summary>Cached log entry</summary>
    private Log9Entry? log;

    /// <summary>Initializes a new instance of the <see cref="FileSystem9Exception"/> class.</summary>
    /// <param name="message">The message that describes the error.</param>
    /// <param name="path">The path.</param>
    /// <param name="innerException">The inner exception.</param>
    /// <param name="eventDescriptor">The event descriptor.</param>
    public FileSystem9Exception(string? message, EntryPath? path, ValueLog9EventDescriptor<PathValue>? eventDescriptor, Exception? innerException = null)
        : this(message, path, innerException, eventDescriptor ?? Event9.FilesystemFileError)
    {
    }

    public FileSystem9Exception(string message, EntryPath? path, Exception? innerException, [NotNull] ValueLog9EventDescriptor<PathValue> eventDescriptor) :
        base(message ?? "", innerException)
    {
        // The descriptor is kept so Log9Entry and WithValues can build the error entry lazily,
        // after construction.
        this.eventDescriptor = eventDescriptor;
        EntryPath = path;
        // Data stores the literal URI and the creation time as strings for logging; pathUri is
        // null when no path was given.
        Data["pathUri"] = path?.LiteralUri;
        // ISO string with precision 9 records when the exception was raised, not when it was
        // logged.
        Data["date"] = Time.Now.DateTimeOffset.ToIsoString(9);
    }

    /// <summary>Gets the path URI.</summary>
    /// <value>The path URI.</value>
    public Uri? PathUri
    {
        get
        {
            // PathUri returns null without a path, while the log methods fall back to the absolute
            // root path instead.
            if (EntryPath is null)
                return null;
            return EntryPath.Uri;
        }
    }

    /// <summary>Path associated with this exception</summary>
    public EntryPath? EntryPath
    {
        get => entryPath;
        private set => entryPath = value;
    }

    /// <summary>
    /// Gets the log.
    /// </summary>
    /// <value>
    /// The log.
    /// </value>
    public Log9Entry Log9Entry
        => log ??= eventDescriptor.GetLog9Entry(new(EntryPath ?? IO.FS9.EntryPath.Absolute()))
           .WithValue((ILog9Exception)this)
        ;

    /// <summary>Alters provided log entry with exception details</summary>
    public Log9Entry WithValues(Log9Entry log9Entry)
    {
        // WithException comes first; the path and error values are then layered on top of that
        // entry.
        log9Entry = log9Entry.WithException(this);
        if (EntryPath is not null)
            log9Entry = log9Entry.WithValue("path", new PathValue(EntryPath));
        // A fresh descriptor entry is built here each time rather than reusing the cached
        // Log9Entry, so this does not fill the cache.
        return log9Entry
            .WithValue(ValueInstance.Error, eventDescriptor.GetLog9Entry(new(EntryPath ?? IO.FS9.EntryPath.Absolute())))
            ;
    }
}
