using System.Security.Cryptography;

/// <summary>
/// Cipher options.
/// </summary>
internal class CipherSettings(string algorithm, CipherMode mode, PaddingMode padding)
{
    /// <summary>
    /// Gets the cipher algorithm name.
    /// </summary>
    /// <value>The algorithm name.</value>
    public string AlgorithmName { get; } = algorithm;
    /// <summary>
    /// Gets the cipher mode.
    /// </summary>
    /// <value>The mode.</value>
    public CipherMode Mode { get; } = mode;
    /// <summary>
    /// Gets the padding mode.
    /// </summary>
    /// <value>The padding mode.</value>
    public PaddingMode Padding { get; } = padding;

    /// <summary>
    /// Determines whether the specified <see cref="T:System.Object" /> is equal to the current <see cref="T:System.Object" />.
    /// </summary>
    /// <param name="obj">The object to compare with the current object.</param>
    /// <returns>
    /// true if the specified object  is equal to the current object; otherwise, false.
    /// </returns>
    public override bool Equals(object? obj)
    {
        // Any CipherSettings subclass passes this check, so comparisons across types rely on the
        // subclass override.
        if (obj is not CipherSettings other)
            return false;
        // Algorithm names are compared with ordinal, case-sensitive string equality.
        return AlgorithmName == other.AlgorithmName
            && Mode == other.Mode
            && Padding == other.Padding
            ;
    }

    /// <summary>
    /// Returns a hash code for this instance.
    /// </summary>
    /// <returns> A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. </returns>
    public override int GetHashCode()
    {
        // Hash code uses the same three fields as Equals, as the hashing contract requires.
        return
              AlgorithmName.GetHashCode()
            ^ Mode.GetHashCode()
            ^ Padding.GetHashCode()
            ;
    }
}
