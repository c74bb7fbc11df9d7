using GalrozaOne.Serialization;

namespace GalrozaOne.IO.Factory;

/// <summary>
/// Encryption algorithm and parameters that describes a stream
/// </summary>
public class EncryptionInformation
{
    /// <summary>
    /// The algorithm
    /// </summary>
    [Serialize(Name = "Cipher")]
    public string? Algorithm;

    /// <summary>
    /// The encryption mode
    /// </summary>
    [Serialize(Name = "Mode")]
    public string? CipherMode;

    /// <summary>
    /// The padding mode
    /// </summary>
    [Serialize(Name = "Padding")]
    public string? PaddingMode;

    /// <summary>
    /// The key offset
    /// </summary>
    [Serialize(Name = "KeyOffset")]
    public int KeyOffset;
}
