/*
 * Holds a named piece of data passed from a source account to a target account, kept only as
 * ciphertext. The constructor encrypts it with the target's public-key algorithm, and GetData
 * decrypts it with the matching private-key algorithm. The object does not change after
 * construction.
 */
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Security.Cryptography.Asymmetric;
using System.Collections.Immutable;
using System.Runtime.Serialization;
using System.Runtime.InteropServices;

namespace GalrozaOne.Server.Objects;

[DataContract(Name = "SharedData")]
public class SharedData
{
    public const string AuthKeyName = "authkey";

    /// <summary>
    /// The source account
    /// </summary>
    [DataMember(Name = "SourceAccount")]
    public readonly AccountName SourceAccount;
    /// <summary>
    /// The target account
    /// </summary>
    [DataMember(Name = "TargetAccount")]
    public readonly AccountName TargetAccount;
    [DataMember(Name = "Name")]
    public readonly string Name;
    [DataMember(Name = "EncryptedData")]
    public readonly ImmutableArray<byte> EncryptedData;

    public SharedData(IReadOnlyList<byte> rawData, PublicKeyAlgorithm targetPublicKeyAlgorithm, string name, AccountName sourceAccount, AccountName targetAccount)
    {
        Name = name;
        SourceAccount = sourceAccount;
        TargetAccount = targetAccount;
        // ToArray yields a fresh array that nothing else references, so wrapping it in the
        // ImmutableArray without a copy still leaves the stored ciphertext unchangeable.
        EncryptedData = ImmutableCollectionsMarshal.AsImmutableArray(targetPublicKeyAlgorithm.Encrypt(rawData.ToArray()).ToArray());
    }

    public byte[] GetData(PublicKeyAlgorithm targetPrivateKeyAlgorithm)
    {
        return targetPrivateKeyAlgorithm.Decrypt(EncryptedData.AsSpan());
    }
}
