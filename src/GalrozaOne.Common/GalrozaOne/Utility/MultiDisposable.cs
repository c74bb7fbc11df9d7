using System;
namespace GalrozaOne.Utility;

/// <summary>
/// A disposable containing other disposables
/// </summary>
/// <seealso cref="System.IDisposable" />
public class MultiDisposable : IDisposable
{
    /// <summary>
    /// Keeps the caller's array as given, so nulls are allowed and skipped on dispose, and elements
    /// are disposed in array order.
    /// </summary>
    private readonly IDisposable[] _disposables;

    /// <summary>
    /// Initializes a new instance of the <see cref="MultiDisposable"/> class.
    /// </summary>
    /// <param name="disposables">The disposables.</param>
    public MultiDisposable(params IDisposable[] disposables) => _disposables = disposables;

    /// <summary>
    /// Dispose the <see cref="IDisposable" />s.
    /// </summary>
    public void Dispose() => _disposables.ForEach(d => d?.Dispose());
}
