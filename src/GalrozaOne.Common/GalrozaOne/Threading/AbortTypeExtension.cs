namespace GalrozaOne.Threading;

/// <summary>
/// <see cref="AbortType"/> extensions
/// </summary>
public static class AbortTypeExtension
{
    /// <summary>
    /// Returns worst abort type
    /// Now > AsSoonAsPossible > Continue
    /// </summary>
    /// <param name="a"></param>
    /// <param name="b"></param>
    /// <returns></returns>
    public static AbortType Or(this AbortType a, AbortType b) => (AbortType)Math.Max((int)a, (int)b);
}
