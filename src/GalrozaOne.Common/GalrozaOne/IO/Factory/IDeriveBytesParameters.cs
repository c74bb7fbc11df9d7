namespace GalrozaOne.IO.Factory;

/// <summary>
/// Holds parameters for deriving password bytes
/// </summary>
public interface IDeriveBytesParameters
{
    /// <summary>
    /// Derivation algorithm
    /// </summary>
    string DerivationAlgorithm { get; }
    /// <summary>
    /// The salt
    /// </summary>
    IEnumerable<byte> Salt { get; }
    /// <summary>
    /// Derivation function
    /// </summary>
    string PseudoRandomFunction { get; }
    /// <summary>
    /// Derivation iteration count
    /// </summary>
    int Iterations { get; }
}
