namespace GalrozaOne.Security.Pem;

/// <summary>
/// PEM part type
/// </summary>
public enum PemPartType
{
    /// <summary>
    /// Certificate
    /// </summary>
    Certificate,
    /// <summary>
    /// RSA Private key
    /// </summary>
    RsaPrivateKey,
    /// <summary>
    /// RSA Public key
    /// </summary>
    RsaPublicKey,
    /// <summary>
    /// (PKCS8) Private key
    /// </summary>
    PrivateKey,
    /// <summary>
    /// Encrypted private key
    /// </summary>
    EncryptedPrivateKey,
    /// <summary>
    /// Unknown type
    /// </summary>
    Unknown,

    /// <summary>
    /// Public key (SubjectPublicKeyInfo)
    /// </summary>
    PublicKey,
}
