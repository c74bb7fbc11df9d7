namespace GalrozaOne;

/// <summary>
/// A disposable holder of a value
/// </summary>
public interface IDisposableValue<out TItem> : IDisposable
{
    /// <summary>
    /// Covariant: a holder of a derived item serves as a holder of its base type.
    /// </summary>
    TItem Value { get; }
}
