namespace GalrozaOne.IO.Console;

/// <summary>
///  Console events
/// </summary>
public enum ConsoleEventType
{
    /// <summary>
    /// Ctrl+C
    /// </summary>
    ControlC = 0,
    /// <summary>
    /// Ctrl+Break
    /// </summary>
    ControlBreak = 1,
    /// <summary>
    /// Close event
    /// </summary>
    Close = 2,
    /// <summary>
    /// Logoff event
    /// </summary>
    Logoff = 5,
    /// <summary>
    /// Shutdown event
    /// </summary>
    Shutdown = 6,
}

/// <summary>
///  Console visibility
/// </summary>
public enum ConsoleVisibility
{
    /// <summary>
    /// Disabled always, child process inherits parent visibility
    /// </summary>
    Default,
    /// <summary>
    /// Disabled permanently
    /// </summary>
    Never,
    /// <summary>
    /// During process start
    /// </summary>
    UntilUse,
    /// <summary>
    /// Hidden
    /// </summary>
    Hidden,
    /// <summary>
    /// Always shown
    /// </summary>
    Visible,
}
