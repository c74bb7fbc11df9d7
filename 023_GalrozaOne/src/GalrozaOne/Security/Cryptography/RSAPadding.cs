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
}
