using System;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using GalrozaOne.Security.Cryptography.Asymmetric;
using GalrozaOne.Security.Cryptography.Certificate;
using GalrozaOne.Security.Cryptography.Signature;

namespace GalrozaOne.Security.Credentials.Universal;

/// <summary>
/// A credential made of an account name and its RSA private key (and the certificate of that key, when there is one).
/// It decrypts what was encrypted for the account, and signs for it.
/// </summary>
[DataContract(Name = "PrivateKeyCredential")]
public class PrivateKeyCredential : Credential
{
    private RSA? _privateKey;

    /// <summary>
    /// Gets the name of the account this key belongs to.
    /// </summary>
    [DataMember(Name = "UserName")]
    public string UserName { get; private set; } = default!;

    /// <summary>
    /// Gets the private key, as a base64 PKCS#1 blob.
    /// </summary>
    [DataMember(Name = "PrivateKeyBlob")]
    public string PrivateKeyBlob
    {
        get => System.Convert.ToBase64String(PrivateKey.ExportRSAPrivateKey());
        private set => _privateKey = ReadPrivateKey(value);
    }

    /// <summary>
    /// Gets the certificate of the key, when there is one.
    /// </summary>
    [DataMember(Name = "PublicKeyCertificate", EmitDefaultValue = false)]
    public string? LiteralPublicKeyCertificate
    {
        get => PublicKeyCertificate?.ToBase64Line();
        private set => PublicKeyCertificate = PublicKeyCertificate.FromBase64Line(value);
    }

    /// <summary>
    /// Gets the certificate of the key, when there is one.
    /// </summary>
    public PublicKeyCertificate? PublicKeyCertificate { get; private set; }

    /// <summary>
    /// Gets the private key.
    /// </summary>
    public RSA PrivateKey => _privateKey ?? throw new InvalidOperationException("The credential holds no private key");

    /// <summary>
    /// Gets the public key algorithm (encrypts for this account, decrypts with its private key).
    /// </summary>
    public PublicKeyAlgorithm PublicKeyAlgorithm => PublicKeyAlgorithm.Create(PrivateKey);

    /// <summary>
    /// Gets the signature algorithm of the private key.
    /// </summary>
    public SignatureAlgorithm SignatureAlgorithm => SignatureAlgorithm.Create(PrivateKey);

    /// <inheritdoc />
    public override string Name => UserName;

    /// <inheritdoc />
    public override string AuthenticationType => "PrivateKey";

    /// <summary>
    /// Constructor for serialization
    /// </summary>
    protected PrivateKeyCredential()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="PrivateKeyCredential"/> class.
    /// </summary>
    /// <param name="name">The account name.</param>
    /// <param name="privateKey">The private key.</param>
    /// <param name="publicKeyCertificate">The certificate of the key, if any.</param>
    public PrivateKeyCredential(string name, RSA privateKey, PublicKeyCertificate? publicKeyCertificate = null)
    {
        UserName = name;
        _privateKey = privateKey;
        PublicKeyCertificate = publicKeyCertificate;
    }

    /// <summary>
    /// Creates the credential from its serializable form.
    /// </summary>
    /// <param name="serializable">The serializable credential.</param>
    public static PrivateKeyCredential FromSerializable(SerializablePrivateKeyCredential serializable)
        => new(serializable.UserName ?? throw new ArgumentException("The credential has no user name", nameof(serializable)),
            ReadPrivateKey(serializable.PrivateKeyBlob ?? throw new ArgumentException("The credential has no private key", nameof(serializable))));

    /// <summary>
    /// Converts to its serializable form.
    /// </summary>
    public SerializablePrivateKeyCredential ToSerializable()
        => new() { UserName = UserName, PrivateKeyBlob = PrivateKeyBlob };

    /// <summary>
    /// Reads a private key: PEM text, or base64 of PKCS#1 or PKCS#8.
    /// </summary>
    private static RSA ReadPrivateKey(string blob)
    {
        var rsa = RSA.Create();
        if (blob.TrimStart().StartsWith("-----", StringComparison.Ordinal))
        {
            rsa.ImportFromPem(blob);
            return rsa;
        }
        var bytes = System.Convert.FromBase64String(blob);
        try
        {
            rsa.ImportRSAPrivateKey(bytes, out _);
        }
        catch (CryptographicException)
        {
            rsa.ImportPkcs8PrivateKey(bytes, out _);
        }
        return rsa;
    }

    public override bool Equals(object? obj) => obj is PrivateKeyCredential other && UserName == other.UserName && PrivateKeyBlob == other.PrivateKeyBlob;

    public override int GetHashCode() => UserName?.GetHashCode() ?? 0;
}
