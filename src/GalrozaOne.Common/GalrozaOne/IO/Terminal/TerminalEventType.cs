using System;

namespace GalrozaOne.IO.Terminal;

/// <summary>
/// Event type
/// </summary>
public enum TerminalEventType
{
    /// <summary>
    /// Ctrl+C.
    /// </summary>
    ControlC,
    /// <summary>
    /// Ctrl+Break
    /// </summary>
    ControlBreak,
    /// <summary>
    /// Console close (definitive)
    /// </summary>
    Close,
    /// <summary>
    /// User logoff
    /// </summary>
    Logoff = 5,
    /// <summary>
    /// System shutdown (definitive)
    /// </summary>
    Shutdown,
}
