namespace GalrozaOne;

/// <summary>
/// Like Lazy&lt;T&gt;, but Dispose will dispose Value if disposable
/// </summary>
public class DisposableLazy<TDisposable> : Lazy<TDisposable>, IDisposable
    where TDisposable : IDisposable
{
    public void Dispose()
    {
        // Checking IsValueCreated keeps Dispose from creating a value only to dispose it.
        if (IsValueCreated)
            Value.Dispose();
    }
}
