using System;

namespace GalrozaOne.IO.FS9;

/// <summary>
/// An entry version, so that we make sure two versions do not make the same one
/// </summary>
public class AnyVersion
{
    /// <summary>
    /// Pairs a path with a timestamp so two versions of one path stay distinct.
    /// </summary>
    private readonly AnyPath _path;
    private readonly DateTime _version;

    /// <summary>
    /// Creates an instance of <see cref="AnyVersion"/>
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="version">The version.</param>
    public AnyVersion(AnyPath path, DateTime version)
    {
        // Neither value is validated; a default path or timestamp is stored as given.
        _path = path;
        _version = version;
    }

    /// <summary>
    /// Gets the path.
    /// </summary>
    /// <value>
    /// The path.
    /// </value>
    public AnyPath Path => _path;

    /// <summary>
    /// Gets the version.
    /// </summary>
    /// <value>
    /// The version.
    /// </value>
    public DateTime Version => _version;
}
