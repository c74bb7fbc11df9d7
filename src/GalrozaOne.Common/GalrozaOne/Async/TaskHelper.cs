using System.Reflection;

namespace GalrozaOne.Async;

/// <summary>
/// Task helpers for results whose type is known at run time only.
/// </summary>
public static class TaskHelper
{
    private static readonly MethodInfo FromResultMethod = typeof(Task).GetMethod(nameof(Task.FromResult))!;

    /// <summary>
    /// Wraps the value into a completed <see cref="Task{TResult}"/> of the given result type
    /// (a completed <see cref="Task"/> for <c>void</c>).
    /// </summary>
    /// <param name="value">The value.</param>
    /// <param name="resultType">The result type of the task.</param>
    public static Task AsCompletedTask(this object? value, Type resultType)
    {
        if (resultType == typeof(void))
            return Task.CompletedTask;
        return (Task)FromResultMethod.MakeGenericMethod(resultType).Invoke(null, new[] { value })!;
    }
}
