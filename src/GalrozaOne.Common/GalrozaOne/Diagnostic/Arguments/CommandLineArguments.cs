/*
 * Holds a command line either as one raw string or as a list of arguments, behind one abstract
 * type with factory methods and implicit conversions from strings and string arrays. Concatenation
 * and equality both work on the argument list, never on the Line text, so instances are compared
 * and joined by their arguments whatever concrete type built them.
 */
using System.Collections;
using System.Runtime.CompilerServices;
using GalrozaOne.Utility;

namespace GalrozaOne.Diagnostic.Arguments;

/// <summary>
/// Lets collection expressions such as ["a", "b"] build an instance through
/// CommandLineArgumentsBuilder.Create.
/// </summary>
[CollectionBuilder(typeof(CommandLineArgumentsBuilder), "Create")]
public abstract class CommandLineArguments : IEqualityComparer<CommandLineArguments>, IEquatable<CommandLineArguments>, IEnumerable<string>
{
    public static readonly CommandLineArguments Empty = new ListCommandLine([]);

    public static CommandLineArguments FromLine(string line) => new StringCommandLine(line);

    public static CommandLineArguments FromArguments(IEnumerable<string> arguments) => new ListCommandLine(arguments);

    public static CommandLineArguments FromArguments(params string[] arguments) => new ListCommandLine(arguments);

    public abstract string Line { get; }
    public abstract IReadOnlyList<string> Arguments { get; }

    public static implicit operator string(CommandLineArguments commandLineArguments)
        => commandLineArguments.Line;

    public static implicit operator CommandLineArguments(string line)
        => FromLine(line);

    public static implicit operator CommandLineArguments(string[] arguments)
        => FromArguments(arguments);

    /// <summary>
    /// Joining works on the argument lists, not on Line strings.
    /// </summary>
    public static CommandLineArguments operator +(CommandLineArguments a, CommandLineArguments b)
    {
        // When one side is empty, the other operand itself is returned rather than a new instance.
        if (a.Arguments.Count == 0) return b;
        if (b.Arguments.Count == 0) return a;
        return FromArguments(a.Arguments.Concat(b.Arguments));
    }

    public IEnumerator<string> GetEnumerator()
        => Arguments.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator()
        => GetEnumerator();

    /// <summary>
    /// Two nulls are equal; a null and a non-null are not.
    /// </summary>
    public static bool operator ==(CommandLineArguments? a, CommandLineArguments? b)
    => a is null ? b is null : a.Equals(b);

    public static bool operator !=(CommandLineArguments? a, CommandLineArguments? b)
        => !(a == b);

    public bool Equals(CommandLineArguments? x, CommandLineArguments? y)
        => x == y;

    public bool Equals(CommandLineArguments? commandLineArguments)
    {
        if (commandLineArguments is null)
            return false;
        // Only the arguments are compared, element by element and in order, so a line-based and a
        // list-based instance with matching arguments are equal.
        return Arguments.SequenceEqual(commandLineArguments.Arguments);
    }

    public override bool Equals(object? obj)
        => Equals(obj as CommandLineArguments);

    /// <summary>
    /// The seed is 0, so an empty list hashes to 0; each argument's hash is folded into the running
    /// value in sequence.
    /// </summary>
    public override int GetHashCode()
        => Arguments.Aggregate(0, (a, b) => a.RotateLeft(1) ^ b.GetSafeHashCode());

    public int GetHashCode(CommandLineArguments obj)
        => obj.GetHashCode();
}

public static class CommandLineArgumentsBuilder
{
    public static CommandLineArguments Create(ReadOnlySpan<string> parts)
    {
        // A span can't be stored beyond this call, so it is copied to an array first.
        return CommandLineArguments.FromArguments(parts.ToArray());
    }
}
