namespace GalrozaOne.Core.Security.Keyrings
{
    /// <summary>
    /// The block cipher of the legacy private keyrings, stored by name in <see cref="LegacySerializablePrivateKeyring"/>.
    /// </summary>
    public enum LegacyBlockAlgorithm
    {
        AES,
    }

    /// <summary>
    /// The cipher mode of the legacy private keyrings.
    /// </summary>
    public enum LegacyBlockMode
    {
        CBC,
    }

    /// <summary>
    /// The padding of the legacy private keyrings.
    /// </summary>
    public enum LegacyBlockPadding
    {
        PKCS7,
    }
}
