using System;
using System.Text;

namespace GalrozaOne.Scram.Utility;

/// <summary>
/// Random String (not Greek)
/// </summary>
public static class RandomString
{
    /// <summary>
    /// Generates a random string.
    /// </summary>
    internal static string NewAlphanumeric(int significantBits)
        => New(significantBits, "abcdefghijklmnopqrstuvwxyz0123456789");


    /// <summary>
    /// Generates a random string.
    /// </summary>
    /// <param name="significantBits">The significant bits, less than 128 also accepted, for non regression.</param>
    /// <param name="randomStringValues">The characters to pick from.</param>
    /// <returns>
    ///  new string
    /// </returns>
    public static string New(int significantBits, string randomStringValues)
    {
        // This is the number of bits of randomness per character, for example log2(36) ≈ 5.17 for
        // the alphanumeric set.
        var bitsPerCharacter = Math.Log2(randomStringValues.Length);
        // Rounding up gives at least the requested number of bits, for example 128 bits over 36
        // characters needs 25 characters.
        var count = (int)Math.Ceiling(significantBits / bitsPerCharacter);
        var buffer = new StringBuilder(count);
        for (var i = 0; i < count; i++)
        {
            // Each index is drawn uniformly from a cryptographic generator, so every character is
            // independent of the others.
            var index = System.Security.Cryptography.RandomNumberGenerator.GetInt32(randomStringValues.Length);
            _ = buffer.Append(randomStringValues[index]);
        }

        return buffer.ToString();
    }
}
