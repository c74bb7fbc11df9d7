// Stand-in for BlowfishNET's BlowfishAlgorithm (Blowfish cipher, not served by a package registry):
// Blowfish as publicly specified (64-bit blocks, 32 to 448-bit keys), as a SymmetricAlgorithm with
// ECB and CBC modes, written from its callers.
using System.Security.Cryptography;

namespace BlowfishNET;

/// <summary>
/// Blowfish symmetric algorithm.
/// </summary>
public class BlowfishAlgorithm : SymmetricAlgorithm
{
    public BlowfishAlgorithm()
    {
        LegalBlockSizesValue = new[] { new KeySizes(64, 64, 0) };
        LegalKeySizesValue = new[] { new KeySizes(32, 448, 8) };
        BlockSizeValue = 64;
        FeedbackSizeValue = 64;
        KeySizeValue = 128;
        ModeValue = CipherMode.CBC;
        PaddingValue = PaddingMode.PKCS7;
    }

    public override ICryptoTransform CreateEncryptor(byte[] rgbKey, byte[]? rgbIV)
        => new BlowfishTransform(true, rgbKey, rgbIV, Mode, Padding);

    public override ICryptoTransform CreateDecryptor(byte[] rgbKey, byte[]? rgbIV)
        => new BlowfishTransform(false, rgbKey, rgbIV, Mode, Padding);

    public override void GenerateIV() => IVValue = RandomNumberGenerator.GetBytes(BlockSizeValue / 8);

    public override void GenerateKey() => KeyValue = RandomNumberGenerator.GetBytes(KeySizeValue / 8);
}
