using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using GalrozaOne.IO.Security.Key;

namespace GalrozaOne.Security;

/// <summary>
/// A block of clear data, that can be protected (encrypted with a key bound to the computer and/or user, the product and an optional data key),
/// and read back from its protected form. The clear bytes are zeroed when disposed.
/// </summary>
public sealed class UnprotectedBlock : IDisposable
{
    private const byte Version = 1;
    private const int NonceLength = 12;
    private const int TagLength = 16;
    private const int HeaderLength = 2;

    /// <summary>
    /// Gets the clear data.
    /// </summary>
    public byte[] Block { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="UnprotectedBlock"/> class.
    /// </summary>
    /// <param name="block">The clear data.</param>
    public UnprotectedBlock(byte[] block)
    {
        Block = block;
    }

    /// <summary>
    /// Protects the block.
    /// </summary>
    /// <param name="level">The protection level.</param>
    /// <param name="dataKey">The data key (optional), also needed to unprotect.</param>
    /// <param name="productID">The product identifier (optional), also needed to unprotect.</param>
    /// <returns>The protected packet</returns>
    public byte[] Protect(DataProtectionLevel level, EncryptionKeyspan? dataKey = null, string? productID = null)
    {
        var packet = new byte[HeaderLength + NonceLength + TagLength + Block.Length];
        packet[0] = Version;
        packet[1] = (byte)level;
        var nonce = packet.AsSpan(HeaderLength, NonceLength);
        RandomNumberGenerator.Fill(nonce);
        var key = DeriveKey(level, productID, dataKey);
        using (var aesGcm = new AesGcm(key, TagLength))
            aesGcm.Encrypt(nonce, Block, packet.AsSpan(HeaderLength + NonceLength + TagLength), packet.AsSpan(HeaderLength + NonceLength, TagLength), packet.AsSpan(0, HeaderLength));
        CryptographicOperations.ZeroMemory(key);
        return packet;
    }

    /// <summary>
    /// Reads a protected packet back.
    /// </summary>
    /// <param name="protectedData">The protected data.</param>
    /// <param name="productID">The product identifier given at protection.</param>
    /// <param name="dataKey">The data key given at protection.</param>
    /// <returns>The clear block, or null if the data can not be unprotected here</returns>
    public static UnprotectedBlock? FromProtected(byte[] protectedData, string? productID, EncryptionKeyspan? dataKey)
    {
        if (protectedData is null || protectedData.Length < HeaderLength + NonceLength + TagLength || protectedData[0] != Version)
            return null;
        var level = (DataProtectionLevel)protectedData[1];
        var key = DeriveKey(level, productID, dataKey);
        try
        {
            var block = new byte[protectedData.Length - HeaderLength - NonceLength - TagLength];
            using var aesGcm = new AesGcm(key, TagLength);
            aesGcm.Decrypt(protectedData.AsSpan(HeaderLength, NonceLength), protectedData.AsSpan(HeaderLength + NonceLength + TagLength),
                protectedData.AsSpan(HeaderLength + NonceLength, TagLength), block, protectedData.AsSpan(0, HeaderLength));
            return new UnprotectedBlock(block);
        }
        catch (CryptographicException)
        {
            return null;
        }
        finally
        {
            CryptographicOperations.ZeroMemory(key);
        }
    }

    private static byte[] DeriveKey(DataProtectionLevel level, string? productID, EncryptionKeyspan? dataKey)
    {
        using var stream = new MemoryStream();
        using (var writer = new BinaryWriter(stream, Encoding.UTF8, true))
        {
            writer.Write("GalrozaOne.UnprotectedBlock");
            writer.Write((byte)level);
            if (level is DataProtectionLevel.Computer or DataProtectionLevel.ComputerAndUser)
                writer.Write(GetComputerIdentity());
            if (level is DataProtectionLevel.User or DataProtectionLevel.ComputerAndUser)
                writer.Write(Environment.UserName);
            writer.Write(productID ?? "");
            var dataKeyBytes = dataKey?.ToArray() ?? Array.Empty<byte>();
            writer.Write(dataKeyBytes.Length);
            writer.Write(dataKeyBytes);
        }
        return SHA256.HashData(stream.ToArray());
    }

    private static string GetComputerIdentity()
    {
        foreach (var machineIdPath in new[] { "/etc/machine-id", "/var/lib/dbus/machine-id" })
        {
            try
            {
                if (File.Exists(machineIdPath))
                    return File.ReadAllText(machineIdPath).Trim();
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }
        return Environment.MachineName;
    }

    /// <inheritdoc />
    public void Dispose()
    {
        CryptographicOperations.ZeroMemory(Block);
    }
}
