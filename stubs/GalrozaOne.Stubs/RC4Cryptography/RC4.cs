// Stand-in for the RC4Cryptography library's RC4 (not served by a package registry): the RC4 stream
// cipher (key scheduling and keystream generation as publicly described), as the code calls it.
namespace RC4Cryptography;

public static class RC4
{
    /// <summary>
    /// XORs the data with the RC4 keystream of the key; applying it twice gives the data back.
    /// </summary>
    public static byte[] Apply(byte[] data, byte[] key)
    {
        if (key.Length == 0)
            throw new ArgumentException("RC4 needs a key", nameof(key));
        var s = new byte[256];
        for (var i = 0; i < 256; i++)
            s[i] = (byte)i;
        // Key scheduling
        for (int i = 0, j = 0; i < 256; i++)
        {
            j = (j + s[i] + key[i % key.Length]) & 0xff;
            (s[i], s[j]) = (s[j], s[i]);
        }
        // Keystream
        var result = new byte[data.Length];
        for (int n = 0, i = 0, j = 0; n < data.Length; n++)
        {
            i = (i + 1) & 0xff;
            j = (j + s[i]) & 0xff;
            (s[i], s[j]) = (s[j], s[i]);
            result[n] = (byte)(data[n] ^ s[(s[i] + s[j]) & 0xff]);
        }
        return result;
    }
}
