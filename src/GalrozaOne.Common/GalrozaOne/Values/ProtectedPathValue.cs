/*
 * Holds a path log value whose text shows a clear or anonymized path and may carry the real path
 * encrypted with a log key. Construction encrypts and anonymizes the path, then joins both into
 * one raw string with a NUL separator, which StringValue returns. GetValue decrypts from the
 * stored V2 bytes, then the V1 bytes, then by parsing the raw string, and caches the result.
 * Without a key, or when decryption fails, the anonymized or clear path is returned instead.
 */
using System.Runtime.Serialization;
using System.Security.Cryptography;
using GalrozaOne.Dimensional;
using GalrozaOne.Information;
using GalrozaOne.IO.FS9;
using GalrozaOne.Log;
using GalrozaOne.Serialization;
using GalrozaOne.Text;
using GalrozaOne.Utility;

namespace GalrozaOne.Values;

/// <summary>
/// Path log value, optionally protected by encryption.
/// </summary>
/// <seealso cref="AnyValue" />
[DataContract(Name = "ProtectedPathValue")]
public class ProtectedPathValue : AnyValue<EntryPath>
{
    /// <summary>
    /// Only DecryptV1 uses it, to read the JSON-serialized path inside a V1 payload.
    /// </summary>
    private static readonly ISerializer serializer = Serializer.CreateNewtonSoftJsonSerializer();

    /// <summary>
    /// Encoded text from EncodeRawValue, for example the anonymized path, the NUL separator, '?'
    /// and unpadded Base64 of the V2 bytes.
    /// </summary>
    private readonly string rawValue;

    /// <summary>
    /// The separator, when the value is anonymized.
    /// </summary>
    public const char Separator = '\0';

    /// <summary>
    /// With a null key, or a path the anonymizer leaves unchanged, the value holds just the clear
    /// path and no encrypted part.
    /// </summary>
    public ProtectedPathValue(EntryPath path, LogEncryptionKey? encryptionKey, OSKernelType? kernelType = null)
        : this(EncryptAndEncode(path, encryptionKey, kernelType))
    {
    }

    /// <summary>
    /// The base value takes the anonymized path when one exists, which keeps the clear path out of
    /// it whenever an encrypted copy is stored.
    /// </summary>
    private ProtectedPathValue(PathPayload data)
        : base("path", data.AnonymizedPath ?? data.ClearOrAnonymizedPath)
    {
        rawValue = data.RawValue;
        ProtectedPathV1 = data.ProtectedPathV12;
        ProtectedPathV2 = data.ProtectedPathV22;
    }

    /// <summary>
    /// The inner (rather mandatory) value.
    /// </summary>
    public override string StringValue
    {
        get { return rawValue; }
    }

    /// <summary>
    /// EmitDefaultValue false leaves null byte arrays out of the serialized form.
    /// </summary>
    [DataMember(Name = "ProtectedValue", EmitDefaultValue = false)]
    public byte[]? ProtectedPathV1 { get; init; }

    [DataMember(Name = "ProtectedValue2", EmitDefaultValue = false)]
    public byte[]? ProtectedPathV2 { get; init; }

    /// <summary>
    /// Filled by the first GetValue call; later calls return it whatever key or kernel type they
    /// pass.
    /// </summary>
    private EntryPath? value;

    public EntryPath? GetValue(LogEncryptionKey? encryptionKey, OSKernelType? kernelType)
    {
        return value ?? (value = Decrypt(encryptionKey, kernelType).ClearOrAnonymizedPath);
    }
    
    private PathPayload Decrypt(LogEncryptionKey? encryptionKey, OSKernelType? kernelType)
    {
        // V2 bytes take priority over V1, and with neither the raw string is parsed; a failed
        // decryption falls back to Value, the anonymized path.
        if (ProtectedPathV2 != null)
        {
            var path = DecryptV2(ProtectedPathV2, encryptionKey, kernelType);
            return new PathPayload
            {
                ClearOrAnonymizedPath = path ?? Value,
                AnonymizedPath = Value,
                ProtectedPathV22 = ProtectedPathV2,
            };
        }
        if (ProtectedPathV1 != null)
        {
            var path = DecryptV1(ProtectedPathV1, encryptionKey);
            return new PathPayload
            {
                ClearOrAnonymizedPath = path ?? Value,
                AnonymizedPath = Value,
                ProtectedPathV12 = ProtectedPathV1,
            };
        }
        return Decrypt(StringValue, encryptionKey, kernelType);
    }

    private static PathPayload Decrypt(string raw, LogEncryptionKey? encryptionKey, OSKernelType? kernelType)
    {
        // Text before the separator is the displayable path; with no separator the encrypted part
        // is null and the path stands alone.
        var (clearOrAnonymizedPathString, encryptedPath) = raw.SplitHalf(Separator);
        var clearOrAnonymizedPath = clearOrAnonymizedPathString == null ? null : EntryPath.FromUriOrPlatform(clearOrAnonymizedPathString, kernelType ?? Information.Platform.PlatformProvider.Kernel);
        if (encryptedPath == null)
            return new PathPayload { ClearOrAnonymizedPath = clearOrAnonymizedPath, RawValue = raw };
        // A leading '?' marks V2 data, encoded in Base64 without its '=' padding; any other text
        // is padded V1 Base64.
        if (encryptedPath.StartsWith("?"))
        {
            var pathBytes = encryptedPath[1..].Base64ToBytes();
            var path = DecryptV2(pathBytes, encryptionKey, kernelType);
            return new PathPayload
            {
                ClearOrAnonymizedPath = path ?? clearOrAnonymizedPath,
                AnonymizedPath = clearOrAnonymizedPath,
                ProtectedPathV22 = pathBytes,
                RawValue = raw,
            };
        }
        var bytes = System.Convert.FromBase64String(encryptedPath);
        var p = DecryptV1(bytes, encryptionKey);
        return new PathPayload
        {
            ClearOrAnonymizedPath = p ?? clearOrAnonymizedPath,
            AnonymizedPath = clearOrAnonymizedPath,
            ProtectedPathV12 = bytes,
            RawValue = raw,
        };
    }

    private static PathPayload EncryptAndEncode(EntryPath path, LogEncryptionKey? encryptionKey, OSKernelType? kernelType)
    {
        var data = Encrypt(path, encryptionKey, kernelType);
        // RawValue depends on the encrypted and anonymized fields, so it is added only after
        // Encrypt has built them.
        return data with { RawValue = EncodeRawValue(data, kernelType)};
    }

    private static PathPayload Encrypt(EntryPath path, LogEncryptionKey? encryptionKey, OSKernelType? kernelType)
    {
        var pathBytes = EncryptV2(path, encryptionKey, kernelType);
        if (pathBytes == null)
            return new PathPayload { ClearOrAnonymizedPath = path };
        var anonymized = EntryPathAnonymizer.Default.GetAnonymized(path);
        // If anonymizing changes nothing, the encrypted copy is dropped because the shown path
        // already equals the real one.
        if (anonymized == path)
            return new PathPayload { ClearOrAnonymizedPath = path };
        return new PathPayload
        {
            ClearOrAnonymizedPath = path,
            AnonymizedPath = anonymized,
            ProtectedPathV22 = pathBytes,
        };
    }

    private static string EncodeRawValue(PathPayload data, OSKernelType? kernelType)
    {
        var path = data.AnonymizedPath ?? data.ClearOrAnonymizedPath;
        var start = path?.ToPlatformOrUri(kernelType);
        // Example: anonymized text X with V2 bytes gives X, the NUL separator, '?', then Base64
        // with trailing '=' removed.
        if (data.ProtectedPathV22 != null)
            return $"{start}{Separator}?{data.ProtectedPathV22.ToBase64String().TrimEnd('=')}";
        if (data.ProtectedPathV12 != null)
            return $"{start}{Separator}{data.ProtectedPathV12.ToBase64String()}";
        return start;
    }

    private static EntryPath? DecryptV1(byte[]? value, LogEncryptionKey? encryptionKey)
    {
        if (value == null)
            return null;
        if (encryptionKey == null)
            return null;
        try
        {
            // A CryptographicException while reading yields null, so callers fall back to the
            // anonymized path.
            using var encrypted = new MemoryStream(value);
            using var clear = encryptionKey.CreateRead(encrypted);
            return serializer.Deserialize<EntryPath>(clear);
        }
        catch (CryptographicException)
        {
        }

        return null;
    }

    private static EntryPath? DecryptV2(byte[]? value, LogEncryptionKey? encryptionKey, OSKernelType? kernelType)
    {
        if (value == null)
            return null;
        if (encryptionKey == null)
            return null;
        try
        {
            using var encrypted = new MemoryStream(value);
            using var decrypt = encryptionKey.CreateRead2(encrypted);
            using var reader = new StreamReader(decrypt);
            var path = reader.ReadLine();
            // Parsing uses the given kernel type or the current platform's kernel; a
            // FileSystem9Exception here also yields null.
            return EntryPath.FromUriOrPlatform(path, kernelType ?? Information.Platform.PlatformProvider.Kernel);
        }
        catch (CryptographicException)
        {
        }
        catch (GalrozaOne.IO.FS9.Exceptions.FileSystem9Exception)
        {
        }
        return null;
    }

    private static byte[]? EncryptV2(EntryPath? clearPath, LogEncryptionKey? encryptionKey, OSKernelType? kernelType)
    {
        if (clearPath == null)
            return null;
        if (encryptionKey == null)
            return null;
        using var encrypt = new MemoryStream();
        // The writer and cipher stream are disposed before ToArray, so all written text is flushed
        // into the memory stream first.
        using (var cipher = encryptionKey.CreateWrite2(encrypt))
        using (var writer = new StreamWriter(cipher, Encodings.UTF8NoBom))
            writer.Write(clearPath.ToPlatformOrUri(kernelType));
        return encrypt.ToArray();
    }

    /// <summary>
    /// A record so EncryptAndEncode can copy it with a with expression; the V12 and V22 fields
    /// carry the V1 and V2 encrypted bytes.
    /// </summary>
    private sealed record PathPayload
    {
        public required EntryPath? ClearOrAnonymizedPath { get; init; }
        public EntryPath? AnonymizedPath { get; init; }
        public byte[]? ProtectedPathV12 { get; init; }
        public byte[]? ProtectedPathV22 { get; init; }
        public string? RawValue { get; init; }
    }
}
