namespace GalrozaOne.Core.Objects.Security;

/// <summary>
/// Account type
/// </summary>
public enum AccountType
{
    /// <summary>
    /// Regular
    /// </summary>
    Regular,
    /// <summary>
    /// Free (hosted, unmanaged, evaluation)
    /// </summary>
    Free,
    /// <summary>
    /// Server
    /// </summary>
    Server,
}
