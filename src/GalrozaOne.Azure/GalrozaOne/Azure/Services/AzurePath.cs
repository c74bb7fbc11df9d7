using GalrozaOne.Azure.IO.FS9;
using GalrozaOne.Azure.Models;
using JetBrains.Annotations;

namespace GalrozaOne.Azure.Services;

/// <summary>
/// Part of a path after the drive ID.
/// </summary>
public abstract class AzurePathDrivePart
{
    /// <summary>
    /// May be null when the path has no part after the drive ID.
    /// </summary>
    public abstract string? DrivePath { get; }

    /// <summary>
    /// Spec may be null; the result may be null as well.
    /// </summary>
    public abstract string? GetPath([CanBeNull] string spec);
}

/// <summary>
/// Common interface for azure paths representations.
/// It may be identical to <see cref="Path"/> on items path,
/// or it may diverge for some special paths.
/// </summary>
public interface IAzurePath
{
    /// <summary>
    /// Gets the host.
    /// </summary>
    string Host { get; }

    /// <summary>
    /// Gets the protocol.
    /// </summary>
    string Protocol { get; }

    /// <summary>
    /// Gets the drive part.
    /// </summary>
    AzurePathDrivePart DrivePart { get; }

    /// <summary>
    /// Name of the entry this path designates.
    /// </summary>
    string Name { get; }

    /// <summary>
    /// Get the (grapĥ) resource path
    /// </summary>
    /// <param name="spec">The spec.</param>
    /// <returns></returns>
    string GetResourcePath(string? spec = null);

    /// <summary>
    /// Gets the drive item path.
    /// </summary>
    /// <param name="spec">The spec.</param>
    /// <returns></returns>
    string? GetDriveItemPath(string? spec = null);

    /// <summary>
    /// Gets the parent item or drive.
    /// </summary>
    /// <returns></returns>
    IAzurePath GetParentItemOrDrive();
}
