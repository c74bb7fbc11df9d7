using System.Linq;
using GalrozaOne.Information.Platform;
using GalrozaOne.IO;
using GalrozaOne.Log.File;
using GalrozaOne.Threading;
using GalrozaOne.Utility;

namespace GalrozaOne.Log;

/// <summary>
/// Log level Severity from the most important to the least important the next one
/// </summary>
public enum Log9Level : byte
{
    /// <summary>
    /// Low debug, typically verbose
    /// </summary>
    LowDebug = 0,

    /// <summary>
    /// Debug category
    /// </summary>
    Debug = 10,

    /// <summary>
    /// Default (information)
    /// </summary>
    Default = 20,

    /// <summary>
    /// Warning
    /// </summary>
    Warning = 30,

    /// <summary>
    /// Error
    /// </summary>
    Error = 40,

    /// <summary>
    /// Failure, non recoverable
    /// </summary>
    Failure = 50
}

/// <summary>
/// Kind for a given log
/// </summary>
public enum Log9Kind : byte
{
    /// <summary>
    /// Default category
    /// </summary>
    Default = 00,

    /// <summary>
    /// Detail type
    /// </summary>
    Details = 10
}

/// <summary>
/// Provider for operating system event log.
/// </summary>
[PlatformImplementation]
public interface ISystemLogger
{
    /// <summary>
    /// Write critical Windows event in the Windows event log
    /// </summary>
    /// <param name="message">Event message.</param>
    void WriteError(string message);

    /// <summary>
    /// Writes the specified log entry.
    /// </summary>
    /// <param name="log9Entry">The log entry.</param>
    /// <param name="eventID">The event ID.</param>
    void Write(Log9Entry log9Entry, int eventID = 0);

    /// <summary>
    /// Writes the specified description.
    /// </summary>
    /// <param name="description">The description.</param>
    /// <param name="level">The level.</param>
    /// <param name="eventID">Event ID</param>
    void Write(string description, Log9Level level, int eventID = 0);
}
