using GalrozaOne.IO.FS9;
using GalrozaOne.Language;
using GalrozaOne.Utility;
using System;

namespace GalrozaOne.Core.Configuration;

[System.ComponentModel.Description("[at «path»] include «filter» | [at «path»] exclude «filter» | [at «path»] clear inherited")]
public class ConfigurationNodeFilter : ConfigurationNode, ILiteralParameter, IComparable, IComparable<ConfigurationNodeFilter>, IEquatable<ConfigurationNodeFilter>
{
    private static readonly Token _include = (Token)"~include" > CacheQueryGrammar.FilterToken;
    private static readonly Token _exclude = (Token)"~exclude" > CacheQueryGrammar.FilterToken;
    private static readonly Token AtPathInclude = CacheQueryGrammar.PathDirective > _include | _include;
    private static readonly Token AtPathExclude = CacheQueryGrammar.PathDirective > _exclude | _exclude;
    private static readonly Token AtPathClear = CacheQueryGrammar.PathDirective > (Token)"~clear" > (Token)"~inherited" | (Token)"~clear" > (Token)"~inherited";
    private static readonly Token AtPathNone = CacheQueryGrammar.PathDirective > (Token)"~none" | "~none";
    private readonly string _filter;
    private readonly ConfigurationNodeFilterType _action;

    /// <summary>
    /// Initializes a new instance of the <see cref="ConfigurationNodeFilter"/> class.
    /// </summary>
    /// <param name="node">The node.</param>
    /// <param name="filter">The filter.</param>
    /// <param name="type">The type.</param>
    public ConfigurationNodeFilter(EntryPath node, string filter, ConfigurationNodeFilterType type) : base(node)
    {
        _filter = filter;
        _action = type;
    }

    protected ConfigurationNodeFilter(string literal, System.Runtime.Serialization.StreamingContext streamingContext)
    {
        (Node, _filter, _action) = FromLiteral(literal);
    }

    /// <summary>
    /// Gets the filter.
    /// </summary>
    /// <value>
    /// The filter.
    /// </value>
    public string Filter => _filter;

    /// <summary>
    /// Gets the type.
    /// </summary>
    /// <value>
    /// The type.
    /// </value>
    public ConfigurationNodeFilterType Type => _action;

    /// <summary>
    /// Whether this filter acts on the entry: it holds a rule (include, exclude or clear; none holds nothing) and stands
    /// at the entry's path or above it, as filters reach down the tree.
    /// </summary>
    public bool Update(ConfigurationNodeFilterUpdate update)
        => Type != ConfigurationNodeFilterType.None && Node.IsSameOrAncestorOf(update.Path);

    private (ConfigurationNodePath node, string filter, ConfigurationNodeFilterType action) FromLiteral(string literal)
    {
        // Exclude is tried before include, then clear, then none; the first grammar that matches
        // decides the type. Text that matches none of them throws FormatException.
        var captures = AtPathExclude.Parse(literal);
        if (captures != null)
            return (FromUriOrCurrentPlatform((string)captures["path"]), (string)captures["filter"], ConfigurationNodeFilterType.Exclude);
        captures = AtPathInclude.Parse(literal);
        if (captures != null)
            return (FromUriOrCurrentPlatform((string)captures["path"]), (string)captures["filter"], ConfigurationNodeFilterType.Include);
        captures = AtPathClear.Parse(literal);
        if (captures != null)
            return (FromUriOrCurrentPlatform((string)captures["path"]), null, ConfigurationNodeFilterType.Clear);
        captures = AtPathNone.Parse(literal);
        if (captures != null)
            return (FromUriOrCurrentPlatform((string)captures["path"]), null, ConfigurationNodeFilterType.None);
        throw new System.FormatException();
    }

    /// <summary>
    /// Convert this instance to a command literal parameter.
    /// </summary>
    public string ToLiteralParameter()
    {
        // Each type has its own text form, and root nodes leave out the "at" prefix. Filter text
        // is quoted when needed so it can be parsed again.
        return Type switch
        {
            ConfigurationNodeFilterType.Clear => Node.Length == 0 ? "clear inherited" : "at " + EnquoteIfNecessary(Node.ToPlatformOrUri()) + " clear inherited",
            ConfigurationNodeFilterType.None => Node.Length == 0 ? "none" : "at " + EnquoteIfNecessary(Node.ToPlatformOrUri()) + " none",
            ConfigurationNodeFilterType.Exclude => Node.Length == 0 ? "exclude " + EnquoteIfNecessary(Filter) : "at " + EnquoteIfNecessary(Node.ToPlatformOrUri()) + " exclude " + EnquoteIfNecessary(Filter),
            ConfigurationNodeFilterType.Include => Node.Length == 0 ? "include " + EnquoteIfNecessary(Filter) : "at " + EnquoteIfNecessary(Node.ToPlatformOrUri()) + " include " + EnquoteIfNecessary(Filter),
            _ => throw new System.ArgumentOutOfRangeException(),
        };
    }

    public int CompareTo(object obj)
    {
        // Any object that is not a ConfigurationNodeFilter becomes null and therefore sorts below
        // this instance.
        return CompareTo(obj as ConfigurationNodeFilter);
    }

    public int CompareTo(ConfigurationNodeFilter other)
    {
        // Null is inferior to everything
        if (other == null)
            return 1;
        // Sorting goes by node, then filter text, then type. Type is reached only when the filter
        // comparison is zero or Filter is null. When this Filter is null the type alone decides,
        // even if the other filter has text.
        return Node.CompareTo(other.Node).NullIfZero() ?? Filter?.CompareTo(other.Filter).NullIfZero() ?? Type.CompareTo(other.Type);
    }

    /// <summary>
    /// Determines whether the specified <see cref="ConfigurationNodeFilter" />, is equal to this instance.
    /// </summary>
    public bool Equals(ConfigurationNodeFilter other)
    {
        if (other == null) return false;
        // The == operator on ConfigurationNodePath is used here, together with plain string
        // equality for the filter.
        return Node == other.Node && Filter == other.Filter && Type == other.Type;
    }

    /// <summary>
    /// Determines whether the specified <see cref="object" />, is equal to this instance.
    /// </summary>
    public override bool Equals(object obj)
    {
        return Equals(obj as ConfigurationNodeFilter);
    }

    /// <summary>
    /// Returns a hash code for this instance.
    /// </summary>
    public override int GetHashCode()
    {
        // GetSafeHashCode is used because Filter is null for clear and none entries.
        return Node.GetHashCode() ^ Filter.GetSafeHashCode() ^ Type.GetHashCode();
    }
}
