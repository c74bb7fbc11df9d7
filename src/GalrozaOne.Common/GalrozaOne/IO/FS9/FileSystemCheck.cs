using GalrozaOne.Log;

namespace GalrozaOne.IO.FS9;

/// <summary>
/// Result of a file system check, with a proper score
/// </summary>
public class FileSystemCheck
{
    /// <summary>
    /// Whether such a score has been fixed
    /// </summary>
    /// <value>
    /// Set if value has been fixed, cleared otherwise
    /// </value>
    public bool Fixed { get; init; }
    /// <summary>
    /// Check log level
    /// </summary>
    public Log9Level Level { get; init; }
    /// <summary>
    /// Gets the legend describing that particular feature.
    /// </summary>
    /// <value>
    /// The legend.
    /// </value>
    public FormattableString Legend { get; init; }
    /// <summary>
    /// Data causing the check result
    /// </summary>
    public FileSystemCheckFlags Reason { get; init; }
}
