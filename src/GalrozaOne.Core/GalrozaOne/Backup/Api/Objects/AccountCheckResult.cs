namespace GalrozaOne.Backup.Api.Objects;

/// <summary>
/// Results from CheckAccount
/// </summary>
public enum AccountCheckResult {
    /// <summary>
    /// The result is OK
    /// </summary>
    OK,

    /// <summary>
    /// Account not found or wrong password
    /// </summary>
    AccountNotFoundOrWrongPassword,

    /// <summary>
    /// Connection error
    /// </summary>
    ConnectionError,
}
