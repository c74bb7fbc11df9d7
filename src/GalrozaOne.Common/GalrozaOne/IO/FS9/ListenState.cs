namespace GalrozaOne.IO.FS9;

/// <summary>
/// State of the change listening of <see cref="StandardNotifyFileSystem9"/>.
/// </summary>
public enum ListenState
{
    /// <summary>Changes are queued and sent</summary>
    Running,
    /// <summary>Changes are queued, not sent, until listening resumes</summary>
    ToBePaused,
    /// <summary>Changes are dropped</summary>
    NotRunning,
}
