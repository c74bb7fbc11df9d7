namespace GalrozaOne.Language;

using System;
using System.Collections;
using System.Diagnostics;

/// <summary>
/// Parsing context
/// </summary>
[DebuggerDisplay("Current: {Debug}, total: {_text}")]
public class Context
{
    /// <summary>
    /// The _text
    /// </summary>
    private readonly string text;

    /// <summary>
    /// The _position
    /// </summary>
    private int position;

    /// <summary>
    /// The _value
    /// </summary>
    private IDictionary values = new Hashtable();

    /// <summary>
    /// Initializes a new instance of the <see cref="Context"/> class.
    /// </summary>
    /// <param name="text">The text.</param>
    public Context(string text)
    {
        // Position starts at 0 and values start empty.
        this.text = text;
    }

    /// <summary>
    /// Gets the rest.
    /// </summary>
    private string Rest => text.Substring(position);

    /// <summary>
    /// Gets the values.
    /// </summary>
    public IDictionary Values => new Hashtable(values);

    /// <summary>
    /// Saves the current values
    /// </summary>
    /// <param name="key">The key.</param>
    /// <param name="value">The value.</param>
    public void SetValue(string key, object? value)
    {
        values[key] = value;
    }

    /// <summary>
    /// Saves the state.
    /// </summary>
    /// <returns></returns>
    public ContextState SaveState() => new(position, Values);

    /// <summary>
    /// Gets the captured text.
    /// </summary>
    /// <param name="state">The state.</param>
    /// <returns></returns>
    public string GetCapturedText(ContextState state) =>
        text.Substring(state.Position, position - state.Position);

    /// <summary>
    /// Restores the state.
    /// </summary>
    /// <param name="state">The state.</param>
    public void RestoreState(ContextState state)
    {
        position = state.Position;
        // Takes the saved table itself; a later SetValue writes into that snapshot, so a state
        // should not be restored twice expecting the same values.
        values = state.Values;
    }

    /// <summary>
    /// Gets the next symbol
    /// </summary>
    /// <returns>next symbol</returns>
    public char GetNext()
    {
        // Past the end Peek returns '\0' but the position still advances, so it can go beyond
        // text.Length.
        char symbol = Peek();
        position++;
        return symbol;
    }

    /// <summary>
    /// Peeks the next symbol.
    /// </summary>
    /// <returns></returns>
    public char Peek()
    {
        if (position >= text.Length)
            return '\0';
        return text[position];
    }

    /// <summary>
    /// Expect the specified symbol.
    /// </summary>
    /// <param name="expectation">The expectation.</param>
    /// <returns>true if specified symbol is in the text</returns>
    public bool Expect(Func<char, bool> expectation)
    {
        // Position is advanced only when the character matches, so a failed Expect consumes
        // nothing.
        if (position >= text.Length)
            return false;
        if (!expectation(text[position]))
            return false;
        position++;
        return true;
    }
}
