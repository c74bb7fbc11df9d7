using System.Security.Cryptography;
using System.Text.Json.Serialization;

namespace GalrozaOne.IO.Factory;

/// <summary>
/// Block cipher modes.
/// </summary>
public static class BlockCipherMode
{
    /// <summary>
    /// The Electronic Code Book mode.
    /// </summary>
    public const string ECB = nameof(CipherMode.ECB);

    /// <summary>
    /// The Cipher Block Chaining mode.
    /// </summary>
    public const string CBC = nameof(CipherMode.CBC);

    /// <summary>
    /// The Cipher Feedback mode.
    /// </summary>
    public const string CFB = nameof(CipherMode.CFB);

    /// <summary>
    /// The CipherText Stealing mode.
    /// </summary>
    public const string CTS = nameof(CipherMode.CTS);

    /// <summary>
    /// The Output Feedback mode.
    /// </summary>
    public const string OFB = nameof(CipherMode.OFB);
}
