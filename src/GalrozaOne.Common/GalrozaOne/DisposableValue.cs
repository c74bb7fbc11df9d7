using GalrozaOne.Utility;

namespace GalrozaOne;

/// <summary>
/// Wraps an object into a disposable value to simplify code
/// </summary>
public class DisposableValue<TItem>(TItem item) : IDisposableValue<TItem>
{
    public TItem Value => item;

    public void Dispose()
    {
        // TryDispose lets any item type be wrapped, whether or not it is disposable.
        Value.TryDispose();
    }
}
