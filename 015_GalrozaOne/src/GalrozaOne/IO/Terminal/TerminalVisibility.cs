namespace GalrozaOne.IO.Terminal;

/// <summary>
/// When a terminal should hide
/// </summary>
public enum TerminalVisibility
{
    /// <summary>
    /// No setting
    /// </summary>
    Default,

    /// <summary>
    /// Never hide
    /// </summary>
    Never,

    /// <summary>
    /// Hide when nothing has been typed
    /// </summary>
    UntilUse
}
