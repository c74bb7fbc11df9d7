using System;
using System.IO;
using System.Reflection;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using GalrozaOne.Utility;
using System.Linq;
using GalrozaOne.Security.Pem;
using GalrozaOne.Serialization.Pem;
using RC4Cryptography;

namespace GalrozaOne.Security.Certificates;

/// <summary>
/// Serializes and de-serializes a certificate into X.509 formats, allowed a fine control over their behaviour.
/// </summary>
public static class X509CertificateSerializer
{
    /// <summary>
    /// Writes the specified certificate into a PFX, including its PrivateKey.
    /// </summary>
    /// <param name="certificate">The certificate.</param>
    /// <param name="password">The password to protect certificate PrivateKey (can be null).</param>
    /// <param name="output">The output.</param>
    public static void WritePfx(this X509Certificate2 certificate, SecureString? password, Stream output)
    {
        var raw = certificate.Export(X509ContentType.Pfx, password);
        output.Write(raw);
    }

    /// <summary>
    /// Writes the specified certificate *only* (without PrivateKey).
    /// </summary>
    /// <param name="certificate">The certificate.</param>
    /// <param name="output">The output.</param>
    /// <param name="asBase64">if set to <c>true</c>, writes as base64 (other optional PEM).</param>
    public static void WriteCert(this X509Certificate certificate, Stream output, bool asBase64 = false)
    {
        if (asBase64)
            WriteCertBase64(certificate, output);
        else
            WriteCertBinary(certificate, output);
    }

    private static void WriteCertBase64(X509Certificate certificate, Stream output)
    {
        var raw = Encoding.ASCII.GetBytes(StringWriterUtility.WriteString(w => PemSerializer.Default.Write(w, certificate)));
        output.Write(raw, 0, raw.Length);
    }

    private static void WriteCertBinary(X509Certificate certificate, Stream output)
    {
        var raw = certificate.Export(X509ContentType.Cert);
        output.Write(raw, 0, raw.Length);
    }

    /// <summary>
    /// Loads the PFX with password.
    /// </summary>
    /// <param name="input">The stream.</param>
    /// <param name="password">The password.</param>
    /// <returns>Certificate</returns>
    public static X509Certificate2 ReadPfx(SecureString? password, Stream input)
    {
        var raw = ReadAll(input);
        X509Certificate2 certificate;
        try
        {
            certificate = new X509Certificate2(raw, password, X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
        }
        catch (CryptographicException _)
        {
            certificate = new X509Certificate2(raw, password, X509KeyStorageFlags.Exportable);
        }
        return new X509Certificate2(certificate);
    }

    private static byte[] ReadAll(Stream stream)
    {
        using var memory = new MemoryStream();
        stream.CopyTo(memory);
        return memory.ToArray();
    }

    /// <summary>
    /// Loads the certificate.
    /// </summary>
    /// <param name="input">The input.</param>
    /// <returns>New instance of <see cref="X509Certificate2" /></returns>
    public static X509Certificate2 ReadCert(Stream input) => new X509Certificate2(ReadAll(input), (SecureString?)null, X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);

    /// <summary>
    /// Creates a certificate from raw string.
    /// </summary>
    /// <param name="cert">The cert.</param>
    public static X509Certificate2 FromCert(string cert) => new(Encoding.ASCII.GetBytes(cert), (SecureString?)null, X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);

    private static string? GetResourceFileName(string name, Assembly assembly)
    {
        return assembly.GetManifestResourceNames()
            .SingleOrDefault(n => n == name || n.EndsWith("." + name));
    }

    /// <summary>
    /// Reads RSA blob in private key format (used by Windows PVK)
    /// </summary>
    /// <param name="password">The password.</param>
    /// <param name="input">The input.</param>
    public static RSA ReadPvk(SecureData password, Stream input)
    {
        var blob = ReadPvkCryptoApi(input, password);
        var key = new RSACryptoServiceProvider();
        key.ImportCspBlob(blob);
        return key;
    }

    /// <summary>
    /// Loads the Pvk certificate.
    /// </summary>
    /// <param name="certificate">The certificate.</param>
    /// <param name="name">Name of the PVK file resource.</param>
    /// <param name="password">The password.</param>
    /// <param name="assembly">The assembly holding the resource.</param>
    public static X509Certificate2? LoadPvk(this X509Certificate2 certificate, string name, SecureData password, Assembly assembly)
    {
        var key = LoadPvkKey(name, password, assembly);
        return key != null ? certificate.EnsurePrivateKey(key) : null;
    }

    private static RSA? LoadPvkKey(string name, SecureData password, Assembly assembly)
    {
        var resourceName = GetResourceFileName(name + ".pvk", assembly);
        if (resourceName == null)
            return null;

        try
        {
            using var stream = assembly.GetManifestResourceStream(resourceName);
            return ReadPvk(password, stream!);
        }
        catch (CryptographicException _)
        {
        }
        return null;
    }

    /// <summary>
    /// Writes PrivateKey in PVK format
    /// </summary>
    /// <param name="certificate">The certificate.</param>
    /// <param name="password">The password to use to encrypt private key.</param>
    /// <param name="output">The output.</param>
    public static void WritePvk(this X509Certificate2 certificate, SecureString? password, Stream output)
    {
        var parameters = X509CertificateUtility.PrivateKey(certificate).ExportParameters(true);
        var cryptoKey = new RSACryptoServiceProvider();
        cryptoKey.ImportParameters(parameters);
        WritePvkCryptoApi(cryptoKey.ExportCspBlob(true), output, password);
    }

    private static void WritePvkCryptoApi(byte[] modulus, Stream output, SecureString? password)
    {
        using var writer = new BinaryWriter(output, Encoding.ASCII, true);
        const uint pvkFileMagic = 0xB0B5F11E;
        const uint certificateBlobType = 0x02;

        var encrypted = password != null;
        writer.Write(pvkFileMagic);
        writer.Write(0); // reserved
        writer.Write(certificateBlobType);
        writer.Write(encrypted ? 1 : 0);

        byte[] salt;
        if (encrypted)
        {
            salt = RandomGenerator.GenerateBytes(16);
        }
        else salt = Array.Empty<byte>();
        writer.Write(salt.Length);
        if (encrypted)
        {
            var key = CreatePvkApi((SecureData)password, salt);
            modulus = CryptModulusRC4(modulus, key);
        }
        writer.Write(modulus.Length);
        writer.Write(salt);
        writer.Write(modulus);
    }

    private static byte[] ReadPvkCryptoApi(Stream input, SecureData password)
    {
        using var reader = new BinaryReader(input);
        const uint pvkFileMagic = 0xB0B5F11E;

        if (reader.ReadUInt32() != pvkFileMagic)
            throw new FormatException();
        reader.ReadUInt32(); // reserved
        reader.ReadUInt32(); // blob type

        var encrypted = reader.ReadUInt32() != 0;
        var saltSize = reader.ReadInt32();
        var blobSize = reader.ReadInt32();
        var salt = reader.ReadBytes(saltSize);
        var modulus = reader.ReadBytes(blobSize);
        if (encrypted)
        {
            var key = CreatePvkApi(password, salt);
            modulus = DecryptPvkApi(key, modulus) ?? DecryptPvkApi(key, modulus, 5) ?? throw new CryptographicException("Invalid password, can’t decrypt private key");
        }
        return modulus;
    }

    private static byte[] CreatePvkApi(SecureData secure, byte[] salt)
    {
        byte[] hash;
        using (var sha = SHA1.Create())
        {
            var password = secure.AsBytes().ToArray();
            sha.TransformBlock(salt, 0, salt.Length, null, 0);
            sha.TransformFinalBlock(password, 0, password.Length);
            hash = sha.Hash!;
        }
        return hash;
    }

    private static byte[]? DecryptPvkApi(byte[] key, byte[] modulus, int keySize = 16)
    {
        modulus = CryptModulusRC4(modulus, key, keySize);
        if (modulus[8] == 'R')
            if (modulus[9] == 'S') if (modulus[10] == 'A') if (modulus[11] == '2')
                            return modulus;
        return null;
    }

    private static byte[] CryptModulusRC4(byte[] modulus, byte[] key)
    {
        return CryptModulusRC4(modulus, key, 16);
    }

    private static byte[] CryptModulusRC4(byte[] modulus, byte[] key, int keySize)
    {
        var withKey = new byte[16];
        Array.Copy(key, withKey, keySize);
        modulus = modulus.Take(8)
            .Concat(RC4.Apply(modulus.Skip(8).ToArray(),
                withKey.Take(16).ToArray()))
            .ToArray();
        return modulus;
    }
}
