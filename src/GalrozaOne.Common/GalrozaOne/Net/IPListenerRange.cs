using System;

namespace GalrozaOne.Net;

/// <summary>
/// IP Listener range
/// </summary>
[Flags]
public enum IPListenerRange
{
    /// <summary>
    /// Loopback adapter only (127.0.0.0/8)
    /// </summary>
    Loopback = 1,
    /// <summary>
    /// Intranet
    /// </summary>
    Intranet = 2,
    /// <summary>
    /// Internet
    /// </summary>
    Internet = 4,
    /// <summary>
    /// Any address
    /// </summary>
    Any = Loopback | Intranet | Internet
}
