namespace GalrozaOne.Security.Cryptography.Symmetric;

using System.Security.Cryptography;

/// <summary>
/// Simple implementation of symmetric algorithm based on the key
/// </summary>
public abstract class SymmetricKeyAlgorithm : SymmetricAlgorithm
{
    /// <summary>
    /// The inner algorithm
    /// </summary>
    protected readonly SymmetricAlgorithm Algorithm;

    /// <summary>
    /// Initializes a new instance of the <see cref="SymmetricKeyAlgorithm"/> class.
    /// </summary>
    /// <param name="algorithm">The algorithm.</param>
    protected SymmetricKeyAlgorithm(SymmetricAlgorithm algorithm) =>
        Algorithm = algorithm;

    /// <inheritdoc />
    public override int BlockSize
    {
        // Every setting is stored only in the inner algorithm, so values set through this wrapper
        // and through the inner instance always agree.
        get => Algorithm.BlockSize;
        set => Algorithm.BlockSize = value;
    }

    /// <inheritdoc />
    public override int FeedbackSize
    {
        get => Algorithm.FeedbackSize;
        set => Algorithm.FeedbackSize = value;
    }

    /// <inheritdoc />
    public override byte[] IV
    {
        get => Algorithm.IV;
        set => Algorithm.IV = value;
    }

    /// <inheritdoc />
    public override byte[] Key
    {
        // Reading and writing go straight through, so whatever the inner algorithm does on a first
        // read without a key (such as generating one) applies here too.
        get => Algorithm.Key;
        set => Algorithm.Key = value;
    }

    /// <inheritdoc />
    public override int KeySize
    {
        // Size checks against LegalKeySizes are left to the inner algorithm, which rejects an
        // unsupported size itself.
        get => Algorithm.KeySize;
        set => Algorithm.KeySize = value;
    }

    /// <inheritdoc />
    public override KeySizes[] LegalBlockSizes => Algorithm.LegalBlockSizes;

    /// <inheritdoc />
    public override KeySizes[] LegalKeySizes => Algorithm.LegalKeySizes;

    /// <inheritdoc />
    public override CipherMode Mode
    {
        // Mode and Padding live on the inner instance, and CreateEncryptor and CreateDecryptor
        // read them there.
        get => Algorithm.Mode;
        set => Algorithm.Mode = value;
    }

    /// <inheritdoc />
    public override PaddingMode Padding
    {
        get => Algorithm.Padding;
        set => Algorithm.Padding = value;
    }

    /// <inheritdoc />
    public override ICryptoTransform CreateDecryptor() => Algorithm.CreateDecryptor();

    /// <inheritdoc />
    public override ICryptoTransform CreateEncryptor() => Algorithm.CreateEncryptor();

    /// <inheritdoc />
    public override void GenerateKey() => Algorithm.GenerateKey();

    /// <inheritdoc />
    public override void GenerateIV() => Algorithm.GenerateIV();
}
