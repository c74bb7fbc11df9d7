namespace GalrozaOne.Net.Utility;

/// <summary>
/// Range an IP address belongs to
/// </summary>
public enum IPAddressRange
{
    /// <summary>
    /// Loopback
    /// </summary>
    Loopback,
    /// <summary>
    /// Intranet
    /// </summary>
    Intranet,
    /// <summary>
    /// Internet
    /// </summary>
    Internet,

    /// <summary>
    /// Not a valid host address (unspecified, broadcast)
    /// </summary>
    NotValid
}
