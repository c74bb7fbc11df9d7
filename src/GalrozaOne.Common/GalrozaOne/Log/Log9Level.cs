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
    Failure = 50,

    // other names for the levels above, and the levels between them
    Trace = 2,
    Verbose = 5,
    Diagnostic = 7,
    Data = 15,
    Information = Default,
    Info = Default,
    Log = Default,
    Notice = 25,
    Warn = Warning,
    Critical = 43,
    Alert = 46,
    Fatal = Failure,
    SystemFailure = Failure,
    Emergency = 55,

    /// <summary>
    /// Above every level: always written
    /// </summary>
    None = byte.MaxValue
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
    Details = 10,

    // other kinds
    Information = 20,
    Info = Information,
    Value = 30,
    Transfer = 40,
    History = 50,
    Trace = 60,
    Debug = 70,
    CommandLineUsage = 80,
    GroupSuffix = 90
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
