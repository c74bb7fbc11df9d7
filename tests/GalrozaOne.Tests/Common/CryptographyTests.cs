/*
 * Checks that a wrapped RSA key pair and a copy made only from its public parameters count as one
 * key for equality and hashing.
 */
using System.Collections.Generic;
using System.Security.Cryptography;
using GalrozaOne.Security.Cryptography.Asymmetric;
using Xunit;

namespace GalrozaOne.Tests.Common;

public class CryptographyTests
{
    [Fact]
    public void AKeyPairAndItsPublicOnlyCopyAreOneKeyInAHashSet()
    {
        using var pair = RSA.Create(2048);
        using var publicOnly = RSA.Create();
        // ExportParameters(false) leaves out the private parts, so publicOnly holds the same
        // modulus and exponent but no private key.
        publicOnly.ImportParameters(pair.ExportParameters(false));
        Assert.Single(new HashSet<PublicKeyAlgorithm> { PublicKeyAlgorithm.Create(pair), PublicKeyAlgorithm.Create(publicOnly) });
    }
}
