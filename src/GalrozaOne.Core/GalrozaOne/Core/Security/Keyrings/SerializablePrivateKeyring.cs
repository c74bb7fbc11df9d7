using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using JetBrains.Annotations;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.IO.Factory;
using GalrozaOne.Serialization;
using GalrozaOne.Utility;

namespace GalrozaOne.Core.Security.Keyrings;

/// <summary>SerializablePrivateKeyring</summary>
[DataContract(Name = nameof(SerializablePrivateKeyring))]
public class SerializablePrivateKeyring : IDeriveBytesParameters
{
    /// <summary>
    /// The private key.
    /// </summary>
    [DataMember(Name = "PrivateKey×DataKey", EmitDefaultValue = false)]
    public byte[] PrivateKey;
    /// <summary>
    /// The data key encrypted using the derivation key
    /// </summary>
    [DataMember(Name = "DataKey×Derivation", EmitDefaultValue = false)]
    public byte[] DataKeyXDerivation;
    /// <summary>
    /// The password salt.
    /// </summary>
    [DataMember(Name = "PasswordSalt", EmitDefaultValue = false)]
    public byte[] PasswordSalting;
    /// <summary>
    /// The password derivation algorithm.
    /// </summary>
    [DataMember(Name ="PasswordDerivation", EmitDefaultValue = false)]
    public string PasswordDerivationAlgorithm;
    /// <summary>
    /// The password derivation pseudo random function.
    /// </summary>
    [DataMember(Name = "PasswordDerivationPseudoRandomFunction", EmitDefaultValue = false)]
    public string PasswordDerivationPseudoRandomFunction; 
    /// <summary>
    /// The password derivation iterations.
    /// </summary>
    [DataMember(Name = "PasswordDerivationIterations", EmitDefaultValue = false)]
    public int PasswordDerivationIterations;

    /// <summary>
    /// The scram keys.
    /// </summary>
    [DataMember(Name = "SCRAM", EmitDefaultValue = false)]
    [CanBeNull]
    public ScramKey[] Scram;

    /// <summary>
    /// The password expiry.
    /// </summary>
    [DataMember(Name = "PasswordExpiry", EmitDefaultValue = false)]
    public DateTimeOffset? PasswordExpiry;

    /// <summary>
    /// The private key pem This a PEM that returns an <see cref="RSAParameters"/>.<br/>
    /// <see cref="PrivateKey"/> is deprecated since 7.0
    /// </summary>
#pragma warning disable 612
    [DataMember(Name = "PrivateKeyPem×DataKey", EmitDefaultValue = false)]
    public byte[] PrivateKeyXDataKey;
#pragma warning restore 612

    /// <summary>
    /// Initializes a new instance of the <see cref="SerializablePrivateKeyring"/> class.
    /// </summary>
    public SerializablePrivateKeyring(IEnumerable<ScramKey> scram)
    {
        // A keyring built here gets either SCRAM keys or password-derivation settings, never both.
        // With SCRAM keys, the password fields keep their defaults (null and 0), and
        // EmitDefaultValue = false leaves them out of the serialized form. The SCRAM sequence is
        // copied with ToArray, so later changes to the caller's sequence are not seen.
        if (scram == null)
        {
            // Each new keyring gets its own random salt of one KiB. These settings are written out
            // with the keyring, so changing them here affects only newly created keyrings.
            PasswordSalting = GalrozaOne.Security.RandomGenerator.GenerateBytes(UnitsUtility.KiB(1));
            PasswordDerivationAlgorithm = "pbkdf2";
            PasswordDerivationPseudoRandomFunction = "sha3:512";
            PasswordDerivationIterations = 300_007;
        }
        else
            Scram = scram.ToArray();
    }

    #region IDeriveBytesParameters implementation
    /// <summary>
    /// Exposes the stored password settings to key derivation. For a keyring built with SCRAM keys,
    /// these return null and 0.
    /// </summary>
    string IDeriveBytesParameters.DerivationAlgorithm => PasswordDerivationAlgorithm;
    IEnumerable<byte> IDeriveBytesParameters.Salt => PasswordSalting;
    string IDeriveBytesParameters.PseudoRandomFunction => PasswordDerivationPseudoRandomFunction;
    int IDeriveBytesParameters.Iterations => PasswordDerivationIterations;
    #endregion
}
