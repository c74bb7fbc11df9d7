/*
 * Names the supported block cipher padding modes with strings taken from the .NET PaddingMode
 * member names.
 */
using System.Security.Cryptography;

namespace GalrozaOne.IO.Factory;

/// <summary>
/// Block cipher padding
/// </summary>
public static class BlockCipherPadding
{
    public const string ISO10126 = nameof(PaddingMode.ISO10126);
    public const string PKCS7 = nameof(PaddingMode.PKCS7);
    public const string None = nameof(PaddingMode.None);
}
