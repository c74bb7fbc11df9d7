namespace GalrozaOne.IO.Factory;

/// <summary>
/// Block cipher names
/// </summary>
public static class BlockCipherName
{
    /// <summary>
    /// Cipher names are matched as strings, so these values must not change.
    /// </summary>
    public const string AES = nameof(AES);
    public const string BlowFish = "Blowfish";
}
