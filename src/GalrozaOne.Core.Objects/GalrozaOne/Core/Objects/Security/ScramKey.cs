/*
 * Holds one realm's stored SCRAM credentials as a data contract: an algorithm name, salt,
 * iteration count, stored key, server key and a DataKey⊻SaltedPassword value. The same instance
 * serves as SCRAM authentication information and as PBKDF2 derivation parameters, reusing
 * Algorithm as the pseudo-random function. Byte inputs are copied into immutable arrays at
 * construction, and equality rests on the DataKeyXSaltedPassword bytes alone.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using GalrozaOne.IO.Factory;
using GalrozaOne.Scram.Authentication;
using GalrozaOne.Utility;

namespace GalrozaOne.Core.Objects.Security
{
    /// <summary>
    /// The debugger view shows the realm, the algorithm, the iteration count and the salt length,
    /// but no key bytes.
    /// </summary>
    [DataContract(Name = "ScramKey")]
    [DebuggerDisplay("{Realm}: {Algorithm} 𝑖={Iterations}, 𝑠={Salt.Length}")]
    public sealed class ScramKey : IScramAuthenticationInformation, IDeriveBytesParameters
    {
        public ScramKey(string realm, string algorithm, IReadOnlyList<byte> salt, int iterations,
            IReadOnlyList<byte> storedKey, IReadOnlyList<byte> serverKey, IReadOnlyList<byte> dataKeyXSaltedPassword)
        {
            Realm = realm;
            Algorithm = algorithm;
            // ToArray makes a fresh copy and AsImmutableArray wraps it without copying again, so
            // later changes to the caller's list do not reach the key.
            Salt = ImmutableCollectionsMarshal.AsImmutableArray(salt.ToArray());
            Iterations = iterations;
            StoredKey = ImmutableCollectionsMarshal.AsImmutableArray(storedKey.ToArray());
            ServerKey = ImmutableCollectionsMarshal.AsImmutableArray(serverKey.ToArray());
            DataKeyXSaltedPassword = ImmutableCollectionsMarshal.AsImmutableArray(dataKeyXSaltedPassword.ToArray());
        }

        [DataMember(Name = "Realm")]
        public string Realm { get; init; }

        [DataMember(Name = "Algorithm")]
        public string Algorithm { get; init; }

        string IScramAuthenticationInformation.AlgorithmName => Algorithm;

        [DataMember(Name = "Salt")]
        public ImmutableArray<byte> Salt { get; init; }

        [DataMember(Name = "Iterations")]
        public int Iterations { get; init; }

        [DataMember(Name = "StoredKey")]
        public ImmutableArray<byte> StoredKey { get; init; }

        [DataMember(Name = "ServerKey")]
        public ImmutableArray<byte> ServerKey { get; init; }

        // IDeriveBytesParameters
        string IDeriveBytesParameters.DerivationAlgorithm => "pbkdf2";
        IEnumerable<byte> IDeriveBytesParameters.Salt => Salt;
        string IDeriveBytesParameters.PseudoRandomFunction => Algorithm;
        int IDeriveBytesParameters.Iterations => Iterations;

        [DataMember(Name = "DataKey⊻SaltedPassword")]
        public ImmutableArray<byte> DataKeyXSaltedPassword { get; init; }

        public bool Equals(ScramKey? other)
        {
            // Only DataKeyXSaltedPassword is compared, through SafeSequenceEqual. The realm, salt,
            // iterations and other keys take no part, and a null or non-ScramKey argument gives
            // false.
            if (other is null) return false;
            return DataKeyXSaltedPassword.SafeSequenceEqual(other.DataKeyXSaltedPassword);
        }

        public override bool Equals(object? obj) => Equals(obj as ScramKey);

        /// <summary>
        /// Folds the salt bytes by rotating the running value left one bit before each XOR. For
        /// salt [1, 2] the value goes 0 → 0 ^ 1 = 1 → 2 ^ 2 = 0.
        /// </summary>
        public override int GetHashCode() => Salt.Aggregate(0, static (hash, b) => (hash.RotateLeft(1) ^ b));
    }
}
