namespace GalrozaOne.Language;

using System.Collections;

/// <summary>
/// Context state
/// </summary>
public class ContextState
{
    /// <summary>
    /// Gets the position.
    /// </summary>
    private int position;

    /// <summary>
    /// Gets the values.
    /// </summary>
    private IDictionary values;

    /// <summary>
    /// Initializes a new instance of the <see cref="ContextState"/> class.
    /// </summary>
    /// <param name="position">The position.</param>
    /// <param name="values">The values.</param>
    public ContextState(int position, IDictionary values)
    {
        this.position = position;
        this.values = values;
    }

    /// <summary>
    /// Gets the position.
    /// </summary>
    public int Position => position;

    /// <summary>
    /// Gets the values.
    /// </summary>
    public IDictionary Values => values;
}
