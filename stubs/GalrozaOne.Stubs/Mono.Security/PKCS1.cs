// Stand-in for Mono.Security's Mono.Security.Cryptography.PKCS1 (not served by a package registry):
// RSAES-PKCS1-v1_5 and RSAES-OAEP encryption schemes (RFC 8017, sections 7.1 and 7.2, MGF1 with the
// given hash and an empty label) over the RSA's raw EncryptValue / DecryptValue.
// Decryption returns null when the message can't be decoded.
using System.Security.Cryptography;

namespace Mono.Security.Cryptography;

public static class PKCS1
{
    public static byte[] Encrypt_v15(RSA rsa, RandomNumberGenerator rng, byte[] M)
    {
        var k = rsa.KeySize / 8;
        if (M.Length > k - 11)
            throw new CryptographicException("Message too long");
        // EM = 0x00 || 0x02 || PS (non-zero random bytes) || 0x00 || M
        var em = new byte[k];
        em[1] = 2;
        var ps = em.AsSpan(2, k - M.Length - 3);
        rng.GetNonZeroBytes(ps);
        M.CopyTo(em, k - M.Length);
        return I2OSP(rsa.EncryptValue(em), k);
    }

    public static byte[]? Decrypt_v15(RSA rsa, byte[] C)
    {
        var k = rsa.KeySize / 8;
        if (C.Length > k || k < 11)
            return null;
        var em = I2OSP(rsa.DecryptValue(C), k);
        if (em[0] != 0 || em[1] != 2)
            return null;
        var separator = Array.IndexOf(em, (byte)0, 2);
        // at least 8 bytes of padding
        if (separator < 10)
            return null;
        return em[(separator + 1)..];
    }

    public static byte[] Encrypt_OAEP(RSA rsa, HashAlgorithm hash, RandomNumberGenerator rng, byte[] M)
    {
        var k = rsa.KeySize / 8;
        var hLen = hash.HashSize / 8;
        if (M.Length > k - 2 * hLen - 2)
            throw new CryptographicException("Message too long");
        var lHash = hash.ComputeHash(Array.Empty<byte>());
        // DB = lHash || PS (zeros) || 0x01 || M
        var db = new byte[k - hLen - 1];
        lHash.CopyTo(db, 0);
        db[db.Length - M.Length - 1] = 1;
        M.CopyTo(db, db.Length - M.Length);
        var seed = new byte[hLen];
        rng.GetBytes(seed);
        Xor(db, MGF1(hash, seed, db.Length));
        Xor(seed, MGF1(hash, db, hLen));
        // EM = 0x00 || maskedSeed || maskedDB
        var em = new byte[k];
        seed.CopyTo(em, 1);
        db.CopyTo(em, 1 + hLen);
        return I2OSP(rsa.EncryptValue(em), k);
    }

    public static byte[]? Decrypt_OAEP(RSA rsa, HashAlgorithm hash, byte[] C)
    {
        var k = rsa.KeySize / 8;
        var hLen = hash.HashSize / 8;
        if (k < 2 * hLen + 2 || C.Length > k)
            return null;
        var em = I2OSP(rsa.DecryptValue(C), k);
        var seed = em[1..(1 + hLen)];
        var db = em[(1 + hLen)..];
        Xor(seed, MGF1(hash, db, hLen));
        Xor(db, MGF1(hash, seed, db.Length));
        var lHash = hash.ComputeHash(Array.Empty<byte>());
        if (em[0] != 0 || !db.AsSpan(0, hLen).SequenceEqual(lHash))
            return null;
        var i = hLen;
        while (i < db.Length && db[i] == 0)
            i++;
        if (i == db.Length || db[i] != 1)
            return null;
        return db[(i + 1)..];
    }

    /// <summary>MGF1 (RFC 8017, B.2.1): hash(seed || counter) blocks, cut to the length.</summary>
    private static byte[] MGF1(HashAlgorithm hash, byte[] seed, int length)
    {
        var mask = new byte[length];
        var input = new byte[seed.Length + 4];
        seed.CopyTo(input, 0);
        for (int counter = 0, done = 0; done < length; counter++)
        {
            input[seed.Length] = (byte)(counter >> 24);
            input[seed.Length + 1] = (byte)(counter >> 16);
            input[seed.Length + 2] = (byte)(counter >> 8);
            input[seed.Length + 3] = (byte)counter;
            var block = hash.ComputeHash(input);
            var n = System.Math.Min(block.Length, length - done);
            Array.Copy(block, 0, mask, done, n);
            done += n;
        }
        return mask;
    }

    private static void Xor(byte[] target, byte[] mask)
    {
        for (var i = 0; i < target.Length; i++)
            target[i] ^= mask[i];
    }

    /// <summary>Integer to octet string of exactly the length (leading zeros added or dropped).</summary>
    private static byte[] I2OSP(byte[] value, int length)
    {
        var start = 0;
        while (value.Length - start > length && value[start] == 0)
            start++;
        if (value.Length - start > length)
            throw new CryptographicException("Integer too large");
        var result = new byte[length];
        Array.Copy(value, start, result, length - (value.Length - start), value.Length - start);
        return result;
    }
}
