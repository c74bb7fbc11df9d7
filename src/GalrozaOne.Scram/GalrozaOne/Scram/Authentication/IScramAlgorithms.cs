using GalrozaOne.Scram.Utility;
using System.Collections.Immutable;

namespace GalrozaOne.Scram.Authentication;

public interface IScramAlgorithms
{
    /// <summary>
    /// Gets the name (plus hash size, like "-512").
    /// </summary>
    string Name { get; }

    /// <summary>
    /// Computes hmac(key, str)
    /// </summary>
    /// <param name="key">The key.</param>
    /// <param name="str">The string.</param>
    ImmutableArray<byte> Hmac(ReadOnlySpan<byte> key, ReadOnlySpan<byte> str);

    /// <summary>
    /// Computes h(str)
    /// </summary>
    /// <param name="str">The string.</param>
    ImmutableArray<byte> Hash(ReadOnlySpan<byte> str);

    /// <summary>
    /// Computes Hi(str, salt, iterations)
    /// </summary>
    /// <param name="str">The string.</param>
    /// <param name="salt">The salt.</param>
    /// <param name="iterations">The iterations.</param>
    ImmutableArray<byte> Pbkdf2(ReadOnlySpan<byte> str, ReadOnlySpan<byte> salt, int iterations);

    /// <summary>
    /// Both nonces come from the same generator, so client and server nonces share one format.
    /// </summary>
    public string CreateClientNonce() => CreateServerNonce();

    /// <summary>
    /// 64 random alphanumeric characters; being alphanumeric, the nonce contains no comma.
    /// </summary>
    public string CreateServerNonce() => RandomString.NewAlphanumeric(64);
}
