using System.Collections.Generic;
using System.Security.Cryptography;
using System.Xml.Serialization;
using GalrozaOne.IO.Security.Key;

namespace GalrozaOne.IO.Factory;

/// <summary>
/// Parameters for key derivation
/// </summary>
public record DeriveBytesParameters(
    string DerivationAlgorithm,
    IEnumerable<byte> Salt,
    string PseudoRandomFunction,
    int Iterations
    ) : IDeriveBytesParameters;
