using System.Collections.Concurrent;
using System.Security;
using GalrozaOne.Diagnostic;
using GalrozaOne.Information.Platform;
using GalrozaOne.IO.FS9;
using GalrozaOne.Transactions;

namespace GalrozaOne.Security;

/// <summary>
/// Provides data protection
/// </summary>
public enum DataProtectionLevel : byte
{
    /// <summary>
    /// Computer named only.
    /// </summary>
    Computer = 1,

    /// <summary>
    /// User-bound (CryptProtectData);
    /// </summary>
    User = 2,

    /// <summary>
    /// Computer and user-bound: CryptProtectData(CRYPTPROTECT_LOCAL_MACHINE)
    /// </summary>
    ComputerAndUser = 3,

    /// <summary>
    /// Cryptographic protection only (product identifier and data key), bound to no computer or user.
    /// </summary>
    CryptographicProtection = 4,

    /// <summary>
    /// Default local protection: computer and user-bound.
    /// </summary>
    LocalComputerUserDefault = ComputerAndUser,

    /// <summary>
    /// Current user on the current computer (the service account when run as a service).
    /// </summary>
    CurrentUserOrMachine = ComputerAndUser,
}
