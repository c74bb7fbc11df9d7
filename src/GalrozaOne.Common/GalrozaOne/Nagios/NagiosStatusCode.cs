namespace GalrozaOne.Nagios;

/// <summary>
///     Sub-system or plugin status code
/// </summary>
public enum NagiosStatusCode
{
    /// <summary>
    /// Critical
    /// </summary>
    Critical = 2,

    /// <summary>
    /// Warning
    /// </summary>
    Warning = 1,

    /// <summary>
    /// Unknown
    /// </summary>
    Unknown = 3,

    /// <summary>
    /// OK
    /// </summary>
    OK = 0,
}
