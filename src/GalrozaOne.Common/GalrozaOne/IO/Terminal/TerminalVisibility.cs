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
    UntilUse,

    /// <summary>Shown as the process decides (same as <see cref="Default"/>)</summary>
    Auto = Default,

    /// <summary>Always shown</summary>
    ForceVisibility,

    /// <summary>Never shown</summary>
    ForceInvisibility,
}
