namespace GalrozaOne.Collections;

/// <summary>
/// Typed persistent file queue
/// </summary>
/// <typeparam name="TValue">The type of the value.</typeparam>
public partial class PersistentFileQueue9<TValue> : PersistentFileQueue9
{
    /// <summary>
    /// Pushes a value into a file queue
    /// Despite thread safety, it is okay for a single thread to push some values and another to pull others
    /// </summary>
    /// <param name="value">The value to be queued.</param>
    public void Push(TValue value)
        => base.Push(value);

    /// <summary>
    /// Tries to pull a value from a file queue.
    /// </summary>
    /// <param name="value">Pulled value.</param>
    /// <param name="beforeDeletion">Before deletion callback.</param>
    /// <param name="oldestFirst">Use multiple sorts</param>
    /// <returns>
    ///   <c>true</c> when pulled, <c>false</c> if empty.
    /// </returns>
    public bool TryPull(out TValue value, Func<TValue, bool>? beforeDeletion = default, bool? oldestFirst = default)
    {
        // The untyped pull is told the item type through the base constructor, so the object
        // returned here is cast back without conversion.
        if (base.TryPull(out var objectValue, ToUntypedPredicate(beforeDeletion), oldestFirst))
        {
            value = (TValue)objectValue!;
            return true;
        }
        // Returning false leaves no value, so callers must check the result before using it.
        value = default!;
        return false;
    }

    /// <summary>
    /// Pulls a value from the queue.
    /// Assumes that a value is available, and crashes if not
    /// </summary>
    /// <param name="beforeDeletion">The before deletion.</param>
    /// <returns>Pulled value</returns>
    public TValue Pull(Func<TValue, bool>? beforeDeletion = default)
        => (TValue)base.Pull(ToUntypedPredicate(beforeDeletion))!;

    /// <summary>
    /// Wraps the typed callback so the base queue can call it with the deserialized object; null
    /// stays null, which means delete without asking.
    /// </summary>
    private static Func<object?, bool>? ToUntypedPredicate(Func<TValue, bool>? predicate)
    {
        if (predicate == null)
            return null;
        return o => predicate((TValue)o!);
    }
}
