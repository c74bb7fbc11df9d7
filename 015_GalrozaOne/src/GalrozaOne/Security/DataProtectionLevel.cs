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
}
