namespace GalrozaOne.Scram.Authentication;

using System.Collections.Immutable;

/// <summary>
/// A record encapsulating SCRAM authentication information
/// </summary>
/// <seealso cref="IScramAuthenticationInformation" />
public record ScramAuthenticationInformation(
    string AlgorithmName,
    ImmutableArray<byte> Salt,
    int Iterations,
    ImmutableArray<byte> StoredKey,
    ImmutableArray<byte> ServerKey) : IScramAuthenticationInformation;
