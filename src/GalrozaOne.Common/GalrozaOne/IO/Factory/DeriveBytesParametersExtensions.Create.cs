using System.Security.Cryptography;
using Pbkdf2;

namespace GalrozaOne.IO.Factory;

public static partial class DeriveBytesParametersExtensions
{
    /// <summary>
    /// Creates the bytes deriver (PBKDF2 over the HMAC of the pseudo-random function), with the input block size of its hash.
    /// </summary>
    /// <param name="parameters">The parameters.</param>
    /// <param name="password">The password.</param>
    /// <returns></returns>
    /// <exception cref="InvalidOperationException">Unknown derivation algorithm</exception>
    public static (DeriveBytes, int) CreateDeriveBytes(this IDeriveBytesParameters parameters, ReadOnlySpan<byte> password)
    {
        if (!string.Equals(parameters.DerivationAlgorithm, "pbkdf2", StringComparison.OrdinalIgnoreCase))
            throw new InvalidOperationException("Unknown derivation algorithm " + parameters.DerivationAlgorithm);
        parameters.CreatePseudoRandomFunction(out var blockSize).Dispose();
        var hashMac = parameters.CreateHashMac(password.ToArray());
        return (new HmacPbkdf2DeriveBytes(hashMac, parameters.Salt.ToArray(), parameters.Iterations), blockSize);
    }
}
