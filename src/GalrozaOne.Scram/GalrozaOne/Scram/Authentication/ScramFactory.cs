namespace GalrozaOne.Scram.Authentication;

/// <summary>
/// IScramFactory factory
/// </summary>
/// <seealso cref="IScramFactory" />
public class ScramFactory : IScramFactory
{
    /// <summary>
    /// Gets the default <see cref="IScramFactory"/>.
    /// </summary>
    public static readonly IScramFactory Default = new ScramFactory();

    /// <summary>
    /// Gets the name of the algorithm.
    /// </summary>
    /// <param name="algorithm">The algorithm.</param>
    public string GetAlgorithmName(string algorithm)
    {
        // Names are compared upper-cased, so "sha2-256" and "SHA2-256" both map to "SHA-256"; any
        // other name passes through unchanged.
        return algorithm.ToUpper() switch
        {
            "SHA2-256" => "SHA-256",
            "SHA2-512" => "SHA-512",
            var other => other
        };
    }

    /// <summary>
    /// Gets the <see cref="IScramAlgorithms"/> for the specified negotiated algorithms.
    /// </summary>
    /// <param name="algorithms">The algorithms.</param>
    /// <exception cref="NotSupportedException"></exception>
    public virtual IScramAlgorithms GetAlgorithms(string algorithms) =>
        GetKnownAlgorithms(algorithms) ??
        throw new NotSupportedException("Unknown algorithm " + algorithms);

    /// <summary>
    /// Returns null for unsupported names so GetAlgorithms can raise a NotSupportedException naming
    /// the input.
    /// </summary>
    private IScramAlgorithms? GetKnownAlgorithms(string algorithm) => GetAlgorithmName(algorithm) switch
    {
        "SHA-1" => new Sha1Algorithms(),
        "SHA-256" => new Sha256Algorithms(),
        "SHA-512" => new Sha512Algorithms(),
        _ => null
    };
}
