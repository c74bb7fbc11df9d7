using GalrozaOne.Utility;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace GalrozaOne.IO.FS9;

/// <summary>
/// An <see cref="EntryPath"/> or <see cref="string"/> (= literal path)
/// </summary>
[DebuggerDisplay("AnyPath: {_pathObject}")]
[CollectionBuilder(typeof(AnyPathBuilder), nameof(AnyPathBuilder.Create))]
public readonly struct AnyPath
    : IEquatable<AnyPath>, IEnumerable<string>
{
    /// <summary>
    /// Holds exactly one of EntryPath, string, Uri or EntryStream, or null for a default instance;
    /// the typed properties below cast it and return null on mismatch.
    /// </summary>
    private readonly object _pathObject;

    private AnyPath(object pathObject)
    {
        _pathObject = pathObject;
    }

    /// <summary>
    /// Gets the URI.
    /// </summary>
    /// <value>
    /// The URI.
    /// </value>
    public Uri? Uri => _pathObject as Uri;

    /// <summary>
    /// Gets the literal path.
    /// </summary>
    /// <value>
    /// The literal path.
    /// </value>
    public string? LiteralPath => _pathObject as string;

    /// <summary>
    /// Gets the entry path.
    /// </summary>
    /// <value>
    /// The entry path.
    /// </value>
    public EntryPath? EntryPath => _pathObject as EntryPath ?? EntryStream?.EntryPath;


    /// <summary>
    /// Gets the entry stream.
    /// </summary>
    /// <value>
    /// The entry stream.
    /// </value>
    public EntryStream? EntryStream => _pathObject as EntryStream;

    /// <summary>
    /// Gets a value indicating whether this instance is null.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is null; otherwise, <c>false</c>.
    /// </value>
    public bool IsNull => _pathObject == null;

    /// <summary>
    /// Performs an implicit conversion from <see cref="GalrozaOne.IO.FS9.EntryPath"/> to <see cref="GalrozaOne.IO.FS9.AnyPath"/>.
    /// </summary>
    /// <param name="entryPath">The entry path.</param>
    /// <returns>
    /// The result of the conversion.
    /// </returns>
    [DebuggerStepThrough]
    public static implicit operator AnyPath(EntryPath entryPath)
    {
        return new AnyPath(entryPath);
    }

    /// <summary>
    /// Performs an implicit conversion from <see cref="string"/> to <see cref="GalrozaOne.IO.FS9.AnyPath"/>.
    /// </summary>
    /// <param name="literalPath">The entry path.</param>
    /// <returns>
    /// The result of the conversion.
    /// </returns>
    [DebuggerStepThrough]
    public static implicit operator AnyPath(string literalPath)
    {
        return new AnyPath(literalPath);
    }

    /// <summary>
    /// Performs an implicit conversion from <see cref="Uri"/> to <see cref="GalrozaOne.IO.FS9.AnyPath"/>.
    /// </summary>
    /// <param name="uri">The URI.</param>
    /// <returns>
    /// The result of the conversion.
    /// </returns>
    [DebuggerStepThrough]
    public static implicit operator AnyPath(Uri uri)
    {
        return new AnyPath(uri);
    }

    /// <summary>
    /// Performs an implicit conversion from <see cref="GalrozaOne.IO.FS9.EntryPath"/> to <see cref="GalrozaOne.IO.FS9.AnyPath"/>.
    /// </summary>
    /// <param name="entryStream">The entry path.</param>
    /// <returns>
    /// The result of the conversion.
    /// </returns>
    [DebuggerStepThrough]
    public static implicit operator AnyPath(EntryStream entryStream)
    {
        return new AnyPath(entryStream);
    }

    /// <summary>
    /// Performs an implicit conversion from <see cref="System.ValueTuple" /> to <see cref="GalrozaOne.IO.FS9.EntryPath"/>.
    /// </summary>
    /// <param name="t">The tuple.</param>
    /// <returns>
    /// The result of the conversion.
    /// </returns>
    [DebuggerStepThrough]
    public static implicit operator AnyPath((EntryStream Stream, EntryPath Path) t)
    {
        // A non-null stream takes precedence over the path, so the result exposes both the stream
        // and, through it, its entry path.
        return t.Stream != null ? t.Stream : t.Path;
    }

    /// <summary>
    /// Gets the entry path. If it does not exist, tries with <see cref="Uri"/>.
    /// </summary>
    public EntryPath? AsEntryPath()
    {
        // An entry stream counts as an entry path here, since the EntryPath property looks through
        // the stream.
        if (EntryPath != null)
            return EntryPath;
        // A literal string path is never converted, so a string-only instance yields null.
        if (Uri != null)
            return IO.FS9.EntryPath.FromUri(Uri);
        return null;
    }

    /// <summary>
    /// Indicates whether the current object is equal to another object of the same type.
    /// </summary>
    /// <param name="other">An object to compare with this object.</param>
    /// <returns>
    /// true if the current object is equal to the <paramref name="other" /> parameter; otherwise, false.
    /// </returns>
    public bool Equals(AnyPath other)
    {
        // The first non-null kind on this side decides the comparison; a path compared with a
        // string holding the same text is unequal, and two default instances are unequal because
        // the Uri check needs a non-null Uri.
        if (EntryPath != null)
            return EntryPath == other.EntryPath;
        if (LiteralPath != null)
            return LiteralPath == other.LiteralPath;
        return Uri != null && Uri == other.Uri;
    }

    /// <summary>
    /// Returns an enumerator that iterates through the collection.
    /// </summary>
    /// <returns>
    /// A <see cref="T:System.Collections.Generic.IEnumerator`1"></see> that can be used to iterate through the collection.
    /// </returns>
    public IEnumerator<string> GetEnumerator()
    {
        // Instances with no entry path and no Uri, including literal strings and defaults,
        // enumerate like the absolute root.
        return (AsEntryPath() ?? IO.FS9.EntryPath.Absolute()).GetEnumerator();
    }

    /// <summary>
    /// Determines whether the specified <see cref="object" />, is equal to this instance.
    /// </summary>
    /// <param name="obj">The <see cref="object" /> to compare with this instance.</param>
    /// <returns>
    ///   <c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.
    /// </returns>
    [DebuggerStepThrough]
    public override bool Equals(object? obj)
    {
        return obj is AnyPath && Equals((AnyPath)obj);
    }

    /// <summary>
    /// Returns a hash code for this instance.
    /// </summary>
    /// <returns>
    /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
    /// </returns>
    [DebuggerStepThrough]
    public override int GetHashCode()
    {
        // Hashes the entry path when there is one, so an entry stream and its entry path hash
        // alike, as Equals treats them as equal.
        return ((object?)EntryPath ?? _pathObject).GetSafeHashCode();
    }

    /// <summary>
    /// Returns an enumerator that iterates through a collection.
    /// </summary>
    /// <returns>
    /// An <see cref="T:System.Collections.IEnumerator" /> object that can be used to iterate through the collection.
    /// </returns>
    [DebuggerStepThrough]
    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    /// <summary>
    /// For debug purpose only.
    /// </summary>
    /// <returns></returns>
    public string ToDebugString()
    {
        if (EntryPath != null)
            return EntryPath.ToDebugString();
        if (LiteralPath != null)
            return $"“{LiteralPath}”";
        if (Uri != null)
            return $"{Uri}";
        return "(null)";
    }
}

/// <summary>
/// Any path builder
/// </summary>
public static class AnyPathBuilder
{
    /// <summary>
    /// Creates an <see cref="AnyPath"/> from a list of path entries.
    /// </summary>
    /// <param name="parts">The list of path entries.</param>
    /// <returns>Instance of <see cref="AnyPath"/>.</returns>
    public static AnyPath Create(ReadOnlySpan<string> parts)
    {
        // Collection expressions always build an absolute entry path, e.g. ["a", "b"] gives the
        // absolute path made of parts a and b.
        return IO.FS9.EntryPath.Absolute(parts);
    }
}
