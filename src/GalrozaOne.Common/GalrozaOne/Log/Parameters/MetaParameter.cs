namespace GalrozaOne.Log.Parameters;

/// <summary>
/// Meta-parameter: to influence the way values are written
/// </summary>
public class MetaParameter
{
    /// <summary>
    /// Sealed to return an empty string, so a meta-parameter never adds text when values are turned
    /// into strings.
    /// </summary>
    public sealed override string ToString() => "";
}
