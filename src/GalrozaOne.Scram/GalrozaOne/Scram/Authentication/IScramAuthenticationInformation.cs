using System.Collections.Immutable;

namespace GalrozaOne.Scram.Authentication;

/// <summary>
/// Interface representing SCRAM authentication informations
/// </summary>
public interface IScramAuthenticationInformation
{
    /// <summary>
    /// Gets the name of the algorithm.
    /// </summary>
    string AlgorithmName { get; }

    /// <summary>
    /// Gets the salt, unencoded.
    /// </summary>
    ImmutableArray<byte> Salt { get; }

    /// <summary>
    /// Gets the iterations.
    /// </summary>
    int Iterations { get; }

    /// <summary>
    /// Gets the stored key.
    /// </summary>
    ImmutableArray<byte> StoredKey { get; }

    /// <summary>
    /// Gets the server key.
    /// </summary>
    ImmutableArray<byte> ServerKey { get; }
}
