using System.Security;
using System.Security.Cryptography;
using GalrozaOne.Information.Platform;
using GalrozaOne.Threading;
using GalrozaOne.Utility;

namespace GalrozaOne.Security;

/// <summary>
///     Generates random data
/// </summary>
public interface IRandomGenerator
{
    /// <summary>
    ///     Generates the bytes.
    /// </summary>
    /// <param name="requiredLength">Minimum required length.</param>
    /// <returns></returns>
    byte[] GenerateBytes(int requiredLength);

    /// <summary>
    /// Returns a random integer that is within a specified range.
    /// </summary>
    /// <param name="min">The min.</param>
    /// <param name="max">The max exclusive.</param>
    /// <returns></returns>
    int GenerateInt(int min, int max);
}
