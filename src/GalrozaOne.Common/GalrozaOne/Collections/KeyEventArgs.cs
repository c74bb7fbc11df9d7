namespace GalrozaOne.Collections;

/// <summary>
/// Event argument for events that concern a dictionary key
/// </summary>
/// <typeparam name="TKey"></typeparam>
public class KeyEventArgs<TKey> : EventArgs
{
    /// <summary>
    /// Carried as is, so a null key is passed through unchanged to handlers.
    /// </summary>
    private readonly TKey _key;

    /// <summary>
    /// Initializes a new instance of the <see cref="KeyEventArgs{TKey}"/> class.
    /// </summary>
    /// <param name="key">The key.</param>
    public KeyEventArgs(TKey key)
    {
        _key = key;
    }

    /// <summary>
    /// Gets the key.
    /// </summary>
    /// <value>
    /// The key.
    /// </value>
    public TKey Key => _key;
}
