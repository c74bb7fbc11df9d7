namespace GalrozaOne.IO.FS9;

/// <summary>
/// Checks that connection is alive
/// </summary>
public enum ConnectionCheckType
{
    /// <summary>
    /// check at transport level
    /// </summary>
    Transport,
    /// <summary>
    /// check at application level
    /// </summary>
    Application,
}
