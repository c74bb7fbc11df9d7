namespace GalrozaOne.Security.Cryptography;

/// <summary>
/// RSA padding
/// </summary>
public enum RSAPadding
{
    /// <summary>
    /// The numeric values may be stored or exchanged, so they must stay fixed.
    /// </summary>
    PKCS1 = 0,
    OAEP = 1,

    /// <summary>
    /// OAEP with SHA-1 (same as <see cref="OAEP"/>)
    /// </summary>
    OaepSHA1 = OAEP,

    /// <summary>
    /// Deterministic padding: zero byte, hash of the message, message length and message, zero-filled
    /// </summary>
    GALROZA1 = 2,
}
