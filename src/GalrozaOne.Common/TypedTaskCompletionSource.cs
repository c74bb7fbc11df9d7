/*
 * Adapts an untyped completion API to a TaskCompletionSource<T>, so Task ends with the cast result
 * or the given exception.
 */
using System;
using System.Threading.Tasks;

/// <summary>
/// Untyped completion source backed by a typed one
/// </summary>
internal sealed class TypedTaskCompletionSource<T> : GalrozaOne.Async.TaskCompletionSource
{
    private readonly TaskCompletionSource<T> _completionSource;

    public TypedTaskCompletionSource()
    {
        _completionSource = new TaskCompletionSource<T>();
    }

    public override Task Task => _completionSource.Task;

    public override void SetResult(object result)
    {
        // The cast throws InvalidCastException when result is not a T, and null works only when T
        // accepts null.
        _completionSource.SetResult((T)result);
    }

    public override void SetException(Exception exception)
    {
        _completionSource.SetException(exception);
    }
}
