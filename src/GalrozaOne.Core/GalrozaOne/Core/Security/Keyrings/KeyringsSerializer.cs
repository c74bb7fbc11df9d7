/*
 * Reads and writes a user's RSA keyring pair on an IFileSystem9. The public keyring stores the RSA
 * public key as PEM inside JSON. The private keyring stores the AES-GCM-encrypted private key and
 * a masked data key, protected either by per-realm SCRAM entries or by an older password
 * derivation. Loading prefers the JSON files named with the Rights marker and falls back to legacy
 * "public" and "private-<Base32 hash>" files. Save writes the JSON format, SaveLegacy writes the
 * older streams, and both can wrap the two writes in one "keyrings" Aggregate. The client API
 * changes the authentication key, removes legacy files, and reads a server-encrypted data key
 * file.
 */
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.IO.Factory;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Exceptions;
using GalrozaOne.IO.FS9.Security;
using GalrozaOne.IO.FS9.Transactions;
using GalrozaOne.IO.Security;
using GalrozaOne.IO.Security.Key;
using GalrozaOne.Log;
using GalrozaOne.Scram;
using GalrozaOne.Scram.Authentication;
using GalrozaOne.Security;
using GalrozaOne.Security.Certificates;
using GalrozaOne.Security.Cryptography;
using GalrozaOne.Security.Pem;
using GalrozaOne.Serialization;
using GalrozaOne.Serialization.Pem;
using GalrozaOne.Transactions;
using GalrozaOne.Utility;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security;
using System.Text;
using VirtualList;

namespace GalrozaOne.Core.Security.Keyrings
{
    /// <summary>
    /// Serializes and deserializes keyrings
    /// </summary>
    public class KeyringsSerializer
    {
        /// <summary>
        /// The rights string, added to the partial names,
        /// to prevent empty device from loading new settings
        /// </summary>
        public const string Rights = "[PSco]";

        /// <summary>
        /// Public keyring file short name
        /// </summary>
        public const string PublicKeyringFileName = "keyring-public" + Rights + ".json";
        /// <summary>
        /// Private keyring file short  name
        /// </summary>
        public const string PrivateKeyringFileName = "keyring-private" + Rights + ".json";

        /// <summary>
        /// Private keyring file short  name
        /// </summary>
        public const string PrivateKeyringFileNameNoRights = "keyring-private.json";

        /// <summary>
        /// The serializer.
        /// </summary>
        public readonly Serializer Serializer =
            Serializer.CreateGalrozaOneJsonDataContractSerializer();

        /// <summary>
        /// Converts RSA keys to PEM bytes when saving and loads RSA objects back from PEM bytes
        /// when reading; every keyring conversion in this class goes through it.
        /// </summary>
        private readonly PemSerializer _pemSerializer = PemSerializer.Default;

        /// <summary>
        /// Default serializer.
        /// </summary>
        public static readonly KeyringsSerializer Default = new KeyringsSerializer();

        /// <summary>
        /// Tries to load the public and private keyring.
        /// </summary>
        public (PublicKeyring publicKeyring, PrivateKeyring privateKeyring) TryLoad(IFileSystem9 fileSystem,
            AuthenticationKey password,
            TransactionSource transactionSource = null, IdentitySource identitySource = null)
        {
            // The public keyring is loaded first, and the private one is only tried when it is
            // found, so a missing public keyring gives (null, null) even if a private file exists.
            var publicKeyring = TryLoadPublicKeyring(fileSystem, transactionSource, identitySource);
            var privateKeyring = publicKeyring == null ? null
                : TryLoadPrivateKeyring(fileSystem, password, transactionSource, identitySource);
            // Either element may be null, so callers must check privateKeyring to detect a wrong
            // or unusable key.
            return (publicKeyring, privateKeyring);
        }

        /// <summary>
        /// Tries the load public keyring.
        /// </summary>
        public PublicKeyring TryLoadPublicKeyring(IFileSystem9 fileSystem,
            TransactionSource transactionSource = null, IdentitySource identitySource = null)
        {
            // TryLoadPublicKeyring9 returns null both when the JSON file is absent and when it
            // fails to load; in either case the legacy "public" file is tried.
            var publicKeyring = TryLoadPublicKeyring9(fileSystem, transactionSource, identitySource);
            if (publicKeyring == null)
            {
                publicKeyring = TryLoadLegacyPublicKeyring(fileSystem, transactionSource, identitySource);
            }

            // Null only when neither the JSON file nor the legacy file gave a keyring.
            return publicKeyring;
        }

        /// <summary>
        /// Tries the load private keyring.
        /// </summary>
        public PrivateKeyring TryLoadPrivateKeyring(IFileSystem9 fileSystem, AuthenticationKey password,
            TransactionSource transactionSource = null, IdentitySource identitySource = null)
        {
            // exists is true once the JSON private file has been opened, even when decoding then
            // fails or needs a password; this decides whether the legacy fallback is allowed.
            var privateKeyring = TryLoadPrivateKeyring9(fileSystem, password, out var exists, transactionSource, identitySource);
            // A null result with exists true means the file was there but could not be unlocked,
            // for example through a wrong password, no SCRAM entry for the realm, or a swallowed
            // CryptographicException.
            if (privateKeyring == null)
            {
                // exists => it's an error
                // no password => it's an error
                if (exists || !password.IsPassword)
                    return null;
                // The legacy fallback applies only when no JSON private file exists and the key
                // reports IsPassword, because legacy file names are derived from a password
                // string.
                privateKeyring = TryLoadLegacyPrivateKeyring(fileSystem, password.AsSecureString, transactionSource, identitySource);
            }

            // Null here means the key unlocked neither format.
            return privateKeyring;
        }

        /// <summary>
        /// Saves the specified public and private keyring.
        /// </summary>
        public void Save(IFileSystem9 fileSystem,
            KeyringsPair keyringsPair,
            TransactionSource transactionSource = null, IdentitySource identitySource = null,
            bool transactional = true)
        {
            // When transactional, both file writes run under one aggregate named "keyrings"; when
            // not, each Create stands on its own and aggregate stays null.
            using var aggregate = transactional ? Aggregate.New("keyrings") : null;
            // The public keyring is written before the private one, and Commit is reached only if
            // both saves return without throwing.
            Save(fileSystem, keyringsPair.PublicKeyring, transactionSource, identitySource);
            Save(fileSystem, keyringsPair.PrivateKeyring, transactionSource, identitySource);
            if (aggregate == null)
                return;
            aggregate.Commit();
        }

        /// <summary>
        /// Saves the specified public keyring.
        /// </summary>
        private void Save(IFileSystem9 fileSystem, PublicKeyring keyring,
            TransactionSource transactionSource = null, IdentitySource identitySource = null)
        {
            // Writes to the fixed PublicKeyringFileName, which carries the Rights marker. The
            // using declaration disposes the stream when the method returns, after Serialize has
            // written to it.
            using var publicKeyringStream = fileSystem.Create(PublicKeyringFileName.ToRelativePath(), access: EntryAccess.Create,
                transactionSource: transactionSource, identitySource: identitySource);
            Serialize(publicKeyringStream, keyring);
        }

        /// <summary>
        /// Saves the specified private keyring.
        /// </summary>
        private void Save(IFileSystem9 fileSystem, PrivateKeyring keyring,
            TransactionSource transactionSource = null, IdentitySource identitySource = null)
        {
            // Same pattern as the public save, with the private file name; the layout written
            // depends on whether the keyring has SCRAM keys.
            using var privateKeyringStream = fileSystem.Create(PrivateKeyringFileName.ToRelativePath(), access: EntryAccess.Create,
                transactionSource: transactionSource, identitySource: identitySource);
            Serialize(privateKeyringStream, keyring);
        }

        /// <summary>
        /// Serializes the specified public keyring.
        /// </summary>
        public void Serialize(Stream publicKeyringStream, PublicKeyring publicKeyring)
        {
            // The RSA public key is turned into PEM bytes by ToSerializable before the JSON
            // serializer writes it.
            Serializer.Serialize(publicKeyringStream, ToSerializable(publicKeyring));
        }

        /// <summary>
        /// Serializes the specified private keyring.
        /// </summary>
        public void Serialize(Stream privateKeyringStream, PrivateKeyring privateKeyring)
        {
            // ToSerializable chooses between the SCRAM layout and the legacy derivation layout.
            Serializer.Serialize(privateKeyringStream, ToSerializable(privateKeyring));
        }

        /// <summary>
        /// Serializes the specified public keyring, and returns a string.
        /// </summary>
        public string Serialize(PublicKeyring publicKeyring)
        {
            using var stream = new MemoryStream();
            Serialize(stream, publicKeyring);
            // Returns the JSON as UTF-8 text; DeserializePublic reverses this by encoding the
            // string back to UTF-8 bytes.
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        /// <summary>
        /// Serializes the specified private keyring, and returns a string.
        /// </summary>
        public string Serialize(PrivateKeyring privateKeyring)
        {
            using var stream = new MemoryStream();
            Serialize(stream, privateKeyring);
            // Same as the public overload; the string contains only the encrypted private key and
            // the masked data key, not the plain key material.
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        /// <summary>
        /// Tries to load the specified file.
        /// </summary>
        public PublicKeyring TryLoadPublicKeyring9(IFileSystem9 fileSystem, TransactionSource transactionSource = null,
            IdentitySource identitySource = null)
        {
            try
            {
                // An absent file is reported by FileSystem9EntryNotFoundException and ignored
                // silently. Any other failure, such as malformed JSON or an unreadable key, is
                // logged, and null is still returned.
                using var stream = fileSystem.Open(PublicKeyringFileName.ToRelativePath(), transactionSource: transactionSource,
                    identitySource: identitySource);
                return LoadPublicKeyring(stream);
            }
            catch (FileSystem9EntryNotFoundException)
            {
                // ignore
            }
            catch (Exception exception)
            {
                Log9.WriteError($"Unexpected exception while trying to load {PublicKeyringFileName}: {exception}");
            }

            return null;
        }

        /// <summary>
        /// Loads the public key ring.
        /// </summary>
        private PublicKeyring LoadPublicKeyring(Stream stream)
        {
            var serializablePublicKeyring = Serializer.Deserialize<SerializablePublicKeyring>(stream);
            return FromSerializable(serializablePublicKeyring);
        }

        /// <summary>
        /// Tries to load the specified file.
        /// </summary>
        public PrivateKeyring TryLoadPrivateKeyring9(IFileSystem9 fileSystem, AuthenticationKey password, out bool exists, TransactionSource transactionSource = null,
            IdentitySource identitySource = null)
        {
            // A null file system counts as "no file", so the caller may go on to the legacy path,
            // which also returns null for a null file system.
            if (fileSystem == null)
            {
                exists = false;
                return null;
            }

            try
            {
                using var stream = fileSystem.Open(PrivateKeyringFileName.ToRelativePath(), transactionSource: transactionSource,
                    identitySource: identitySource);
                // exists is set right after Open succeeds and before decryption, so a later
                // decryption failure still reports the file as present.
                exists = true;
                return LoadPrivateKeyring(stream, password);
            }
            catch (FileSystem9EntryNotFoundException)
            {
                exists = false;
            }
            catch (InvalidOperationException)
            {
                // password needed
                exists = true;
            }

            // Only "not found" and InvalidOperationException are caught here. Other exceptions
            // from deserializing propagate to the caller, unlike the public keyring loader, which
            // logs them.
            return null;
        }

        /// <summary>
        /// Loads the private key ring.
        /// </summary>
        private PrivateKeyring LoadPrivateKeyring(Stream stream, AuthenticationKey password)
        {
            var serializablePrivateKeyring = Serializer.Deserialize<SerializablePrivateKeyring>(stream);
            return FromSerializable(serializablePrivateKeyring, password);
        }

        /// <summary>
        /// To the serializable.
        /// </summary>
        private SerializablePublicKeyring ToSerializable(PublicKeyring publicKeyring)
        {
            // PublicKeyType is stored next to the PEM bytes so that FromSerializable can pass it
            // back to TryLoadRSA.
            var serializablePublicKeyring = new SerializablePublicKeyring
            {
                PublicKeyType = PemPartType.PublicKey,
                PublicKey = _pemSerializer.GetPemData(publicKeyring.PublicKey, PemPartType.PublicKey)
            };
            return serializablePublicKeyring;
        }

        /// <summary>
        /// To the serializable.
        /// </summary>
        private SerializablePrivateKeyring ToSerializable(PrivateKeyring privateKeyring)
        {
            // A keyring with SCRAM keys is written in the layout with a Scram array. Otherwise the
            // legacy layout is written, and Scram is left unassigned. FromSerializable tells the
            // two apart by whether Scram is null.
            if (privateKeyring.HasScramKeys)
                return ToNewSerializable(privateKeyring);
            return ToLegacySerializable(privateKeyring);
        }

        /// <summary>
        /// To legacy, derivation-based keyring.
        /// </summary>
        private SerializablePrivateKeyring ToLegacySerializable(PrivateKeyring privateKeyring)
        {
            // Built without SCRAM keys; the encrypted private key and the masked data key are
            // filled in below.
            var legacySerializablePrivateKeyring = new SerializablePrivateKeyring(null);

            var passwordExpiry = privateKeyring.PasswordExpiry;
            // A null expiry stays null. Otherwise the DateTime is turned into a DateTimeOffset,
            // and loading gives it back as LocalDateTime.
            legacySerializablePrivateKeyring.PasswordExpiry = passwordExpiry == null ? null
                : new DateTimeOffset(passwordExpiry.GetValueOrDefault());

            // create a derivation
            using var deriveBytes = legacySerializablePrivateKeyring.CreateDeriveBytes(privateKeyring.Password.AsSecureString).Item1;
            // The deriving object comes from the serializable keyring itself (Item1 of a tuple),
            // so FromLegacySerializable can later call DeriveBytes on the loaded object to get the
            // same stream of bytes.
            var dataKeyBytes = privateKeyring.DataKey.ToArray();
            // Pads the data key with random bytes up to the minimum length. For example, with a
            // minimum of 1024 and a 600-byte key, 424 random bytes are appended, and these remain
            // part of the stored data key.
            dataKeyBytes = AdjustDataKeyLength(dataKeyBytes);
            // One derived byte is produced for each data key byte, so the XOR below masks every
            // byte.
            var derivedBytes = deriveBytes.GetBytes(dataKeyBytes.Length);
            // The first 32 derived bytes become the AES key that encrypts the private key PEM; the
            // same bytes also mask the start of the data key.
            var key = derivedBytes.Take(32).ToArray();
            var privateKey = _pemSerializer.GetPemData(privateKeyring.PrivateKey, PemPartType.PrivateKey);
            legacySerializablePrivateKeyring.PrivateKey = GalrozaOne.IO.Security.Cryptography.AutoEncrypt("AES-GCM", null, null,
                (EncryptionKey)key, privateKey, 0, privateKey.Length, null);
            // Stores the data key XORed with the derived bytes. Loading re-derives the bytes and
            // XORs again: for example, 0x5A XOR 0x0F gives a stored 0x55, and 0x55 XOR 0x0F gives
            // back 0x5A.
            legacySerializablePrivateKeyring.DataKeyXDerivation = BytesUtility.Xor(dataKeyBytes, derivedBytes).ToArray();
            return legacySerializablePrivateKeyring;
        }

        /// <summary>
        /// To new, JSON-based keyring.
        /// </summary>
        private SerializablePrivateKeyring ToNewSerializable(PrivateKeyring privateKeyring)
        {
            // The SCRAM keys are passed to the constructor and also assigned to Scram below. A
            // non-null Scram is what selects the SCRAM path when loading.
            var serializablePrivateKeyring = new SerializablePrivateKeyring(privateKeyring.GetScramKeys().Values);

            var passwordExpiry = privateKeyring.PasswordExpiry;
            var actualPasswordExpiry = passwordExpiry == null ? (DateTimeOffset?)null
                : new DateTimeOffset(passwordExpiry.GetValueOrDefault());
            // Same expiry conversion as in the legacy layout: null stays null.
            serializablePrivateKeyring.PasswordExpiry = actualPasswordExpiry;

            var privateKey = _pemSerializer.GetPemData(privateKeyring.PrivateKey, PemPartType.PrivateKey);
            // The private key PEM is encrypted with element 0 of the data key rather than with a
            // password-derived key. Loading decrypts it with the whole data keyspan rebuilt from a
            // matching SCRAM entry.
            serializablePrivateKeyring.PrivateKeyXDataKey = GalrozaOne.IO.Security.Cryptography.AutoEncrypt("AES-GCM", null, null,
                privateKeyring.DataKey[0], privateKey, 0, privateKey.Length, null);
            serializablePrivateKeyring.Scram = privateKeyring.GetScramKeys().Values.ToArray();
            return serializablePrivateKeyring;
        }


        /// <summary>
        /// Adjusts DataKey length (must be at least 1024)
        /// </summary>
        private static byte[] AdjustDataKeyLength(byte[] keyringDataKey, int length = PrivateKeyring.DataKeyMinimumLength)
        {
            // Keys already at or above the minimum length are returned unchanged, including longer
            // ones.
            if (keyringDataKey.Length >= length)
                return keyringDataKey;
            // Only the missing tail is random, so the original bytes keep their positions at the
            // front.
            return keyringDataKey.Concat(RandomGenerator.GenerateBytes(length - keyringDataKey.Length)).ToArray();
        }


        /// <summary>
        /// From the serializable version
        /// </summary>
        private PublicKeyring FromSerializable(SerializablePublicKeyring serializablePublicKeyring)
        {
            // Rebuilds the RSA key from the stored part type and PEM bytes.
            return new PublicKeyring(_pemSerializer.TryLoadRSA(serializablePublicKeyring.PublicKeyType,
                serializablePublicKeyring.PublicKey));
        }

        /// <summary>
        /// From the serializable, to internal, version
        /// </summary>
        private PrivateKeyring FromSerializable(SerializablePrivateKeyring serializablePrivateKeyring,
            AuthenticationKey password)
        {
            PrivateKeyring privateKeyring;
            try
            {
                // A null Scram array means the legacy derivation layout, which only needs the
                // password as a SecureString; otherwise the SCRAM entries are tried with the full
                // AuthenticationKey.
                privateKeyring = serializablePrivateKeyring.Scram == null
                    ? FromLegacySerializable(serializablePrivateKeyring, password.AsSecureString)
                    : FromNewSerializable(serializablePrivateKeyring, password);
            }
            catch (CryptographicException)
            {
                // A CryptographicException, such as a failed decryption, is turned into null.
                // Other exceptions propagate, and TryLoadPrivateKeyring9 catches
                // InvalidOperationException among them.
                privateKeyring = null;
            }

            return privateKeyring;
        }

        /// <summary>
        /// Loads via Scram, using the first matching key
        /// </summary>
        private PrivateKeyring FromNewSerializable(SerializablePrivateKeyring serializablePrivateKeyring,
            AuthenticationKey password)
        {
            // Only entries whose Realm equals the key's realm are tried, in stored order. The
            // query is lazy and stops at the first entry that yields a keyring, and it returns
            // null when no entry matches or verifies.
            return serializablePrivateKeyring.Scram
                .Where(scram => scram.Realm == password.Realm)
                .Select(scram => FromNewSerializable(serializablePrivateKeyring, password, scram))
                .WhereNonNull()
                .FirstOrDefault();
        }

        /// <summary>
        /// Loads via the given Scram key
        /// </summary>
        private PrivateKeyring FromNewSerializable(SerializablePrivateKeyring serializablePrivateKeyring,
            AuthenticationKey password, ScramKey scram)
        {
            // The stopwatch only feeds the debug performance laps logged below.
            var stopwatch = Stopwatch.StartNew();

            Log9.WriteDebug("Starting to load private keyring");
            var algorithms = ScramFactory.Default.GetAlgorithms(scram.Algorithm);
            // Recomputes the SCRAM keys from the password, the entry's salt and its iteration
            // count, so the password can be checked before anything is decrypted.
            var keys = algorithms.ComputeKeys(password.Password.AsSpan(), scram.Salt.AsSpan(), scram.Iterations);
            // A StoredKey mismatch means a wrong password for this entry; null lets the caller
            // move on to the next entry of the same realm.
            if (!scram.StoredKey.SequenceEqual(keys.StoredKey))
                return null;
            // Derives exactly as many bytes as the masked data key holds, so each stored byte has
            // a matching mask byte.
            var dataKey = scram.DeriveBytes(password.Password.AsSpan(), scram.DataKeyXSaltedPassword.Length);
            // The data key is not built up front: the virtual list asks XorKeyReader for ranges
            // and unmasks them on demand.
            var dataKeySpan = new ListEncryptionKeyspan(new VirtualReadOnlyList<byte>(
                new XorKeyReader(dataKey, scram.DataKeyXSaltedPassword),
                scram.DataKeyXSaltedPassword.Length, 32));
            // Decrypts the private key PEM written by ToNewSerializable with the unmasked data
            // keyspan.
            var privateKeyBytes = GalrozaOne.IO.Security.Cryptography.AutoDecrypt(dataKeySpan,
                serializablePrivateKeyring.PrivateKeyXDataKey, 0, serializablePrivateKeyring.PrivateKeyXDataKey.Length, null);
            stopwatch.NewLap().WriteDebugPerformance(
                $"Loaded {privateKeyBytes.Length} private key bytes. Loading RSA");
            var rsa = _pemSerializer.TryLoadRSA(PemPartType.PrivateKey, privateKeyBytes);
            stopwatch.NewLap().WriteDebugPerformance("Loaded RSA, loading xor key");
            // The loaded SCRAM array is handed to the keyring, so saving it again writes the SCRAM
            // layout with every realm entry kept.
            return new PrivateKeyring(rsa,
                dataKeySpan, password,
                serializablePrivateKeyring.PasswordExpiry?.LocalDateTime,
                serializablePrivateKeyring.Scram);
        }

        /// <summary>
        /// Legacy decoding has no stored-key check. The bytes derived from the password both
        /// decrypt the private key and unmask the data key, so a wrong password is only noticed if
        /// decryption fails.
        /// </summary>
        private PrivateKeyring FromLegacySerializable(SerializablePrivateKeyring serializablePrivateKeyring,
            SecureString password)
        {
            var stopwatch = Stopwatch.StartNew();

            Log9.WriteDebug("Starting to load private keyring");
            // The derived length equals the stored masked data key length, matching what
            // ToLegacySerializable produced.
            var key = serializablePrivateKeyring.DeriveBytes(password, serializablePrivateKeyring.DataKeyXDerivation.Length);
            // The whole derived byte list is given as the keyspan for decrypting the
            // AES-GCM-encrypted private key PEM.
            var privateKey = GalrozaOne.IO.Security.Cryptography.AutoDecrypt(new ListEncryptionKeyspan(key),
                serializablePrivateKeyring.PrivateKey, 0, serializablePrivateKeyring.PrivateKey.Length, null);
            stopwatch.NewLap().WriteDebugPerformance(
                $"Loaded {privateKey.Length} private key bytes. Loading RSA");
            var rsa = _pemSerializer.TryLoadRSA(PemPartType.PrivateKey, privateKey);
            stopwatch.NewLap().WriteDebugPerformance("Loaded RSA, loading xor key");
            // The data key is unmasked lazily with the same derived bytes that were used as the
            // decryption key.
            var dataKeySpan = new ListEncryptionKeyspan(new VirtualReadOnlyList<byte>(
                new XorKeyReader(key, serializablePrivateKeyring.DataKeyXDerivation),
                serializablePrivateKeyring.DataKeyXDerivation.Length, 32));
            // No SCRAM keys are passed here, unlike the SCRAM path.
            return new PrivateKeyring(rsa,
                dataKeySpan, password,
                serializablePrivateKeyring.PasswordExpiry?.LocalDateTime);
        }

        #region streams

        /// <summary>
        /// Deserializes public keyring from the specified string.
        /// </summary>
        public PublicKeyring DeserializePublic(string s)
        {
            // The reverse of Serialize(PublicKeyring): the UTF-8 bytes of the string are read as
            // the JSON public keyring.
            using var stream = new MemoryStream(Encoding.UTF8.GetBytes(s));
            return LoadPublicKeyring(stream);
        }

        /// <summary>
        /// Deserializes private keyring from the specified string.
        /// </summary>
        public PrivateKeyring DeserializePrivate(string s, AuthenticationKey password)
        {
            // Goes through the same decoding as loading from a file, but without
            // TryLoadPrivateKeyring9's handlers. A CryptographicException still gives null, while
            // other exceptions reach the caller.
            using var stream = new MemoryStream(Encoding.UTF8.GetBytes(s));
            return LoadPrivateKeyring(stream, password);
        }

        #endregion

        #region client API

        /// <summary>
        /// Sets a new authentication key but keeping the (encrypted) data same.
        /// Does it the legacy way: directly updates the files, with no transaction support
        /// </summary>
        public void SetAuthenticationKey(IFileSystem9 fileSystem,
            AuthenticationKey oldPassword, AuthenticationKey newPassword,
            TransactionSource transactionSource = null, IdentitySource identitySource = null)
        {
            // The old key must unlock the current keyring, with the legacy fallback included.
            var (publicKeyring, privateKeyring) = TryLoad(fileSystem, oldPassword, transactionSource, identitySource);
            // Thrown when the old key unlocks nothing, or when no public keyring was found, since
            // TryLoad then skips the private keyring.
            if (privateKeyring == null)
                throw new ArgumentException(nameof(oldPassword));
            // Existing SCRAM entries are copied so that keys of other realms still unlock the
            // rewritten keyring.
            var scramKeys = new Dictionary<string, ScramKey>();
            if (privateKeyring.HasScramKeys)
                scramKeys.AddRange(privateKeyring.GetScramKeys());
            // Adds or replaces only the new key's realm entry, wrapping the same DataKey. For
            // example, with old realms Password and X and a new key in realm Password, the
            // Password entry is replaced and X is kept.
            scramKeys[newPassword.Realm] = PrivateKeyring.CreateScramKey(newPassword, privateKeyring.DataKey);
            // The same RSA key and data key are reused, so encrypted data stays readable; the
            // password expiry is reset to null.
            privateKeyring = new PrivateKeyring(privateKeyring.PrivateKey, privateKeyring.DataKey, newPassword,
                null, scramKeys.Values);
            // Only the private file is rewritten here. The public file changes only through the
            // legacy cleanup below.
            Save(fileSystem, privateKeyring, transactionSource, identitySource);

            // Legacy files can only exist for password-realm keys, since their names are derived
            // from a password.
            if (oldPassword.Realm == nameof(AuthenticationKey.Password))
            {
                TryRemoveLegacyKeyring(fileSystem, publicKeyring, oldPassword, transactionSource, identitySource);
            }
        }

        /// <summary>
        /// Moves a legacy keyring out of the way. When a public keyring is given, it is first
        /// written to the JSON public file so that deleting the legacy "public" file does not lose
        /// the public key.
        /// </summary>
        private void TryRemoveLegacyKeyring(IFileSystem9 fileSystem, PublicKeyring publicKeyring, AuthenticationKey oldPassword,
            TransactionSource transactionSource, IdentitySource identitySource)
        {
            // Keys outside the Password realm never had legacy files, so nothing is done for them.
            if (oldPassword?.Realm != nameof(AuthenticationKey.Password))
                return;

            // If no legacy private file exists for this password, nothing is removed, not even the
            // legacy public file.
            var legacyPrivateName = GetLegacyPrivateFileName(oldPassword);
            if (!fileSystem.Exists(legacyPrivateName.ToRelativePath(), EntryAccess.Read))
                return;

            // remove public
            if (publicKeyring != null)
                Save(fileSystem, publicKeyring, transactionSource, identitySource);
            // TryRemove is used for each legacy file.
            fileSystem.TryRemove(GetLegacyPublicFileName().ToRelativePath(),
                transactionSource: transactionSource, identitySource: identitySource);

            // remove private
            fileSystem.TryRemove(legacyPrivateName.ToRelativePath(),
                transactionSource: transactionSource, identitySource: identitySource);
        }

        /// <summary>
        /// Tries to remove a legacy keyring.
        /// </summary>
        public void TryRemoveLegacyKeyring(IFileSystem9 fileSystem, AuthenticationKey oldPassword,
            TransactionSource transactionSource = null, IdentitySource identitySource = null)
        {
            // No public keyring is passed, so the legacy public file is deleted without being
            // rewritten to the JSON name first.
            TryRemoveLegacyKeyring(fileSystem, null, oldPassword, transactionSource, identitySource);
        }

        /// <summary>
        /// Clears the data key.
        /// </summary>
        public void ClearDataKey(IFileSystem9 fileSystem)
        {
            // The file name here must stay the same as the one in TryLoadDataKey.
            const string dataKeyFileName = "keyring-data.json";
            var dataKeyPath = dataKeyFileName.ToRelativePath();
            if (!fileSystem.Exists(dataKeyPath, EntryAccess.Read))
                return;
            // The file is overwritten with a serialized null rather than removed, so it still
            // exists afterwards.
            fileSystem.Save<string>(null, dataKeyPath, access: EntryAccess.Create);
        }

        /// <summary>
        /// Loads data key, if any, from server
        /// </summary>
        public EncryptionKeyspan TryLoadDataKey(IFileSystem9 fileSystem, X509Certificate2 serverCertificate)
        {
            const string dataKeyFileName = "keyring-data.json";
            var dataKeyPath = dataKeyFileName.ToRelativePath();
            // An absent data key file means no data key was provided, and null is returned.
            if (!fileSystem.Exists(dataKeyPath, EntryAccess.Read))
                return null;
            var encryptedDataKey = fileSystem.Load<byte[]>(dataKeyPath);
            // A file holding no data, such as one written by ClearDataKey, also gives null.
            if (encryptedDataKey == null)
                return null;
            // The data key is decrypted with RSA OAEP-SHA1 using the server certificate's private
            // key, so the certificate must carry one.
            return RSAUtility.Decrypt(serverCertificate.PrivateKey()!, encryptedDataKey, RSAPadding.OaepSHA1);
        }

        /// <summary>
        /// Create a private filename based on the user password.
        /// </summary>
        private static string GetLegacyPrivateFileName(string prefix, AuthenticationKey password)
        {
            // A null password gives a null IV and therefore a null file name.
            var iv = GetIV("SHA1", password.AsSecureString);
            if (iv == null)
                return null;

            // The name uses the SHA1 of the SHA1 digest of the UTF-8 password, so the password
            // itself never appears. The 20-byte hash encodes to 32 Base32 characters, for example
            // "private-" followed by 32 characters.
            var hashBytes = GalrozaOne.IO.Security.Cryptography.ComputeHash("SHA1", iv);
            var b32 = Base32.Encode(hashBytes, false);
            return prefix + "-" + b32;
        }

        /// <summary>
        /// Gets the legacy private keyring file name.
        /// </summary>
        public string GetLegacyPrivateFileName(AuthenticationKey password) => GetLegacyPrivateFileName("private", password);

        /// <summary>
        /// Gets the legacy public keyring file name.
        /// </summary>
        public string GetLegacyPublicFileName() => "public";

        /// <summary>
        /// Gets an IV.
        /// </summary>
        private static byte[] GetIV(string algo, SecureString password)
        {
            if (password == null)
                return null;
            // The SecureString is turned into an ordinary managed string to hash its UTF-8 bytes.
            return GalrozaOne.IO.Security.Cryptography.ComputeHash(algo, Encoding.UTF8.GetBytes(password.ToInsecureString()));
        }

        #endregion

        #region Legacy client

        /// <summary>
        /// Saves the public keyring in legacy format
        /// </summary>
        private void SaveLegacy(IFileSystem9 fileSystem, PublicKeyring keyring, TransactionSource transactionSource, IdentitySource identitySource)
        {
            // Legacy saves open the file with EntryAccess.Write, whereas the JSON saves use
            // EntryAccess.Create.
            using var stream = fileSystem.Create(GetLegacyPublicFileName().ToRelativePath(), access: EntryAccess.Write,
                transactionSource: transactionSource, identitySource: identitySource);
            // The start time is taken only to log how long legacy serialization took.
            var time = Time.Now.DateTimeUtc;
            keyring.SerializeLegacy(stream);
            Log9Utility.WriteDebugPerformance(Time.Now.DateTimeUtc - time, "Serialized public keyring");
        }

        /// <summary>
        /// Saves the private keyring in legacy format
        /// </summary>
        void SaveLegacy(IFileSystem9 fileSystem, PrivateKeyring keyring, TransactionSource transactionSource, IdentitySource identitySource)
        {
            // Forwards to SaveLegacyPrivate, which picks the file name from the keyring's
            // password.
            SaveLegacyPrivate(fileSystem, keyring, transactionSource, identitySource);
        }

        private void SaveLegacyPrivate(IFileSystem9 fileSystem, PrivateKeyring keyring, TransactionSource transactionSource, IdentitySource identitySource)
        {
            // The file name depends on the keyring's password, so every password writes to its own
            // legacy private file.
            using var stream = fileSystem.Create(GetLegacyPrivateFileName(keyring.Password).ToRelativePath(), access: EntryAccess.Write,
                transactionSource: transactionSource, identitySource: identitySource);
            keyring.SerializeLegacy(stream);
        }

        /// <summary>
        /// Saves the specified public and private keyring.
        /// </summary>
        public void SaveLegacy(IFileSystem9 fileSystem,
            KeyringsPair keyringsPair,
            TransactionSource transactionSource = null, IdentitySource identitySource = null,
            bool transactional = true)
        {
            // Same aggregate pattern as Save: Commit happens only in transactional mode and after
            // both legacy writes return.
            using var aggregate = transactional ? Aggregate.New("keyrings") : null;
            SaveLegacy(fileSystem, keyringsPair.PublicKeyring, transactionSource, identitySource);
            SaveLegacy(fileSystem, keyringsPair.PrivateKeyring, transactionSource, identitySource);
            if (aggregate == null)
                return;
            aggregate.Commit();
        }

        /// <summary>
        /// Loads the public key ring, in legacy format
        /// </summary>
        public PublicKeyring TryLoadLegacyPublicKeyring(IFileSystem9 fileSystem,
            TransactionSource transactionSource = null, IdentitySource identitySource = null)
        {
            try
            {
                // Same handling as the JSON public loader: "not found" is silent, while any other
                // failure is logged and gives null.
                using var stream = fileSystem.Open(GetLegacyPublicFileName().ToRelativePath(), transactionSource: transactionSource,
                    identitySource: identitySource);
                return PublicKeyring.DeserializeLegacy(stream);
            }
            catch (FileSystem9EntryNotFoundException)
            {
                // ignore
            }
            catch (Exception exception)
            {
                Log9.WriteError($"Unexpected exception while trying to load {GetLegacyPublicFileName()}: {exception}");
            }

            return null;
        }

        /// <summary>
        /// Loads the private key ring.
        /// </summary>
        private PrivateKeyring TryLoadLegacyPrivateKeyring(IFileSystem9 fileSystem, SecureString password, TransactionSource transactionSource,
            IdentitySource identitySource)
        {
            // A null file system gives null instead of an exception.
            if (fileSystem == null)
                return null;
            try
            {
                // The name is derived from the password, so a wrong password usually points to a
                // file that does not exist and gives null through the "not found" handler. Other
                // exceptions propagate.
                using var stream = fileSystem.Open(GetLegacyPrivateFileName((AuthenticationKey)password).ToRelativePath(), transactionSource: transactionSource,
                    identitySource: identitySource);
                return PrivateKeyring.DeserializeLegacy(stream, password);
            }
            catch (FileSystem9EntryNotFoundException)
            {
            }

            return null;
        }

        #endregion

        /// <summary>
        /// Reads key bytes as a derived key xored with a stored key.
        /// </summary>
        private sealed class XorKeyReader : IVirtualListReader<byte>
        {
            /// <summary>
            /// The bytes derived from the password, one for each masked byte.
            /// </summary>
            private readonly IReadOnlyList<byte> _derivedKey;
            /// <summary>
            /// The stored masked bytes; XORing them with the derived bytes gives back the data key.
            /// </summary>
            private readonly ImmutableArray<byte> _xorKey;

            public XorKeyReader(IReadOnlyList<byte> derivedKey, IEnumerable<byte> xorKey)
            {
                _derivedKey = derivedKey;
                // Copies the masked bytes into an array once and wraps it as an ImmutableArray
                // without a second copy.
                _xorKey = ImmutableCollectionsMarshal.AsImmutableArray(xorKey.ToArray());
            }

            /// <summary>
            /// An offset past the end throws. An offset equal to the length gives an empty result,
            /// and count is clipped to the derived length. For example, with 1024 derived bytes,
            /// offset 1000 and count 64 give count 24.
            /// </summary>
            public IEnumerable<byte> Get(int offset, int count)
            {
                if (offset > _derivedKey.Count)
                    throw new ArgumentOutOfRangeException(nameof(offset), "Offset after end");
                if (offset + count > _derivedKey.Count)
                    count = _derivedKey.Count - offset;
                if (count == 0)
                    return Array.Empty<byte>();
                // Pairs each derived byte with the masked byte at the same position, taking the
                // same range from both.
                return BytesUtility.Xor(_derivedKey.Skip(offset).Take(count), _xorKey.AsSpan().Slice(offset, count));
            }
        }
    }
}
