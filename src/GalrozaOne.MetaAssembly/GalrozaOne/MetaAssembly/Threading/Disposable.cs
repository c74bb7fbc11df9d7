using System;

namespace GalrozaOne.MetaAssembly.Threading;

/// <summary>
/// Creates a disposable
/// </summary>
public sealed class Disposable : IDisposable
{
    private readonly Action disposer;
    
    /// <summary>
    /// Wraps an action that runs when the object is disposed.
    /// </summary>
    private Disposable(Action disposer)
	{
        this.disposer = disposer;
	}

    #region IDisposable Members

	/// <inheritdoc />
	public void Dispose()
    {
        GC.SuppressFinalize(this);
        DisposeInternal(true);
    }

    private void DisposeInternal(bool disposing)
    {
        // The disposer runs on every Dispose call, so the owner must dispose only once.
        disposer();
    }

    #endregion

    /// <summary>
    /// Create a disposable.
    /// </summary>
    /// <param name="disposer">The disposer.</param>
    /// <returns>The disposable</returns>
    public static IDisposable Create(Action disposer) =>
        new Disposable(disposer);

    /// <summary>
    /// Create a disposable.
    /// </summary>
    /// <typeparam name="TArg1">The type of the argument1.</typeparam>
    /// <param name="disposer">The disposer.</param>
    /// <param name="arg1">The argument1.</param>
    /// <returns>The disposable</returns>
    public static IDisposable Create<TArg1>(Action<TArg1> disposer, TArg1 arg1) =>
        Create(() => disposer(arg1));
}
