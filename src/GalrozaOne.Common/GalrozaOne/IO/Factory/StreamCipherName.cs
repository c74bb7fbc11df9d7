namespace GalrozaOne.IO.Factory;

/// <summary>
/// Stream cipher names
/// </summary>
public static class StreamCipherName
{
    /// <summary>
    /// The hyphenated name is the stored identifier, so it must stay spelled as is.
    /// </summary>
    public const string AesGcm = "AES-GCM";
}
