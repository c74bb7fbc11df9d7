using System;
using System.Collections.Immutable;
using System.Runtime.Serialization;
using GalrozaOne.Dimensional;

namespace GalrozaOne.Log;

/// <summary>
/// A Log9 entry that will behave as a <see cref="Log9Entry"/>.
/// Only the literal form is parsed once and the parts are parsed when required.
/// </summary>
[DataContract(Name = nameof(LazyLog9Entry))]
public class LazyLog9Entry : Log9Entry
{
    /// <summary>
    /// Raw entry, never null.
    /// </summary>
    private readonly Literal3Parser _walk;

    private DateTimeOffset? _time;
    private Log9Event _event;
    private Log9Level? _level;
    private Log9Kind? _kind;
    private Log9Group _group;
    private ImmutableDictionary<string, AnyValue> _values;

    /// <summary>
    /// The literal is kept as is; each part is parsed only on first access and cached.
    /// </summary>
    private LazyLog9Entry(string s) => _walk = new(s);

    /// <summary>
    /// Date/time of the event.
    /// Only change this if it is a log of past event.
    /// </summary>
    /// <value>The time.</value>
    public override DateTimeOffset Time => _time ??= _walk.Time;

    /// <summary>
    /// The event related to this entry.
    /// </summary>
    /// <value>
    /// The event.
    /// </value>
    public override Log9Event Event => _event ??= _walk.Event;

    /// <summary>
    /// The level of this entry.
    /// </summary>
    /// <value>The level.</value>
    public override Log9Level Level => _level ??= _walk.Level;

    /// <summary>
    /// The kind of this entry.
    /// Log9 supports multi-line entries.
    /// </summary>
    public override Log9Kind Kind => _kind ??= _walk.Kind;

    /// <summary>
    /// Gets the group.
    /// </summary>
    /// <value>The group.</value>
    public override Log9Group Group => _group ??= _walk.Group;

    /// <summary>
    /// Gets the values of this entry.
    /// </summary>
    /// <value>The values.</value>
    public override ImmutableDictionary<string, AnyValue> Values => _values ??= _walk.Values;

    /// <inheritdoc/>
    protected override string DebugLiteral => $"{_walk}{(_walk == null ? " (raw)" : " (parsed)")}";

    /// <summary>
    /// Creates a Log9 entry from literal representation.
    /// If the literal format is known, parsing of the parts is deferred.
    /// </summary>
    /// <param name="literal">The literal representation as returned by <see cref="Log9Entry.ToString"/>.</param>
    /// <returns></returns>
    public static Log9Entry FromString(string literal)
    {
        // Literals that Literal3Parser cannot handle are parsed eagerly by the base class, so
        // callers may get a plain Log9Entry.
        return Literal3Parser.CanParse(literal) ? new LazyLog9Entry(literal) : Log9Entry.FromString(literal);
    }

    /// <summary>
    /// Returns the literal representation of this instance.
    /// </summary>
    /// <returns></returns>
    /// <remarks>
    /// When ToString is overridden in a derived class, Equals and GetHashCode
    /// should be overriden based on the literal.
    /// </remarks>
    public override string ToString()
    {
        return _walk.ToString();
    }

    /// <inheritdoc />
    public override bool Equals(Log9Entry entry)
    {
        // try the fast way first
        if (entry is LazyLog9Entry lazyLog9Entry)
            return _walk.LiteralEquals(lazyLog9Entry._walk);
        // fallback to slow way
        return base.Equals(entry);
    }

    /// <inheritdoc />
    public override int GetHashCode()
    {
        return _walk.GetLiteralHashCode();
    }
}
