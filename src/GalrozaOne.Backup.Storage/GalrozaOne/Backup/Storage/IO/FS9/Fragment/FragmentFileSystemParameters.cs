using GalrozaOne.IO.Factory;
using GalrozaOne.IO.Security.Key;
using GalrozaOne.Utility;

namespace GalrozaOne.Backup.Storage.IO.FS9.Fragment;

/// <summary>
/// Parameters of a <see cref="FragmentFileSystem9"/>: key, ciphers, signature and fragment sizes.
/// A stored "parameters" file overrides the name cipher, the signature algorithm and the fragment size.
/// </summary>
public record FragmentFileSystemParameters
{
    /// <summary>
    /// The parameters used when none are given.
    /// </summary>
    public static FragmentFileSystemParameters Default { get; } = new();

    /// <summary>
    /// The data key (fragments, names and version files are encrypted with it).
    /// </summary>
    public EncryptionKeyspan? EncryptionKey { get; init; }

    /// <summary>
    /// The optional cache of decrypted names.
    /// </summary>
    public INameCache? NameCache { get; init; }

    /// <summary>
    /// The size of the fragments a file is cut into.
    /// </summary>
    public int FragmentSize { get; init; } = UnitsUtility.MiB(4);

    /// <summary>
    /// Up to this size, data is stored in the version file itself rather than in fragments.
    /// </summary>
    public int? ImmediateFragmentSize { get; init; } = 10_000;

    /// <summary>
    /// The cipher of fragments, version files and .info files.
    /// </summary>
    public string? EncryptionAlgorithm { get; init; } = StreamCipherName.AesGcm;

    public string? EncryptionCipherMode { get; init; }

    public string? EncryptionPaddingMode { get; init; }

    /// <summary>
    /// The cipher of the backing names; it gives the same output for the same name, so that a name can be looked up.
    /// </summary>
    public string? NameEncryptionAlgorithm { get; init; } = "AES";

    public string? NameEncryptionCipherMode { get; init; } = "CBC";

    public string? NameEncryptionPaddingMode { get; init; } = "PKCS7";

    /// <summary>
    /// A <see cref="Fragment.NameEncryptionType"/> value.
    /// </summary>
    public int NameEncryptionType { get; init; } = (int)Fragment.NameEncryptionType.Fixed;

    /// <summary>
    /// The hash that names fragments (content addressing) and signs version folders.
    /// </summary>
    public string SignatureAlgorithm { get; init; } = "SHA256";

    /// <summary>
    /// Whether the references of fragmented forks are encrypted as well as immediate data.
    /// </summary>
    public bool EncryptFragmentedForks { get; init; } = true;

    /// <summary>
    /// The protocols this file system answers for.
    /// </summary>
    public IEnumerable<string> FallbackProtocols { get; init; } = Array.Empty<string>();
}
