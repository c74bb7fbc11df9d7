namespace GalrozaOne.Dimensional;

/// <summary>
/// Properties for dimensions
/// </summary>
[Flags]
public enum DimensionProperties
{
    /// <summary>
    /// No property
    /// </summary>
    None,
    /// <summary>
    /// Binary factor should use binary representation:
    /// 2^10 = 1024
    /// </summary>
    AllowBinaryPrefix = 1,
}
