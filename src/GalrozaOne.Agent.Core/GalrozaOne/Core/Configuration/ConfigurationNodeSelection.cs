using GalrozaOne.IO.FS9;
using GalrozaOne.Language;
using GalrozaOne.Utility;
using System;

namespace GalrozaOne.Core.Configuration;

/// <summary>
/// A path of the configuration included in, or excluded from, a selection set (Configuration.Node.Selection). Written
/// and read in the form of the other node settings.
/// </summary>
[System.ComponentModel.Description("[at «path»] include «set» | [at «path»] exclude «set»")]
public class ConfigurationNodeSelection : ConfigurationNode, ILiteralParameter, IEquatable<ConfigurationNodeSelection>
{
    private static readonly Token _set = Token.Text.KeepCaptureAs("set");
    private static readonly Token _include = (Token)"~include" > _set;
    private static readonly Token _exclude = (Token)"~exclude" > _set;
    private static readonly Token AtPathInclude = CacheQueryGrammar.PathDirective > _include | _include;
    private static readonly Token AtPathExclude = CacheQueryGrammar.PathDirective > _exclude | _exclude;

    public ConfigurationNodeSelection(ConfigurationNodePath node, string selectionSetName, ConfigurationNodeSelectionType type) : base(node)
    {
        SelectionSetName = selectionSetName;
        Type = type;
    }

    protected ConfigurationNodeSelection(string literal, System.Runtime.Serialization.StreamingContext streamingContext)
    {
        var (node, selectionSetName, type) = FromLiteral(literal);
        Node = node;
        SelectionSetName = selectionSetName;
        Type = type;
    }

    /// <summary>
    /// The selection at a path given as text (a path of the current platform or a URI).
    /// </summary>
    public static ConfigurationNodeSelection FromSelectionSet(string path, string selectionSetName, ConfigurationNodeSelectionType type)
        => new(EntryPath.FromUriOrCurrentPlatform(path), selectionSetName, type);

    /// <summary>
    /// The selection set; null once the set is removed (the path stays, detached).
    /// </summary>
    public string SelectionSetName { get; set; }

    public ConfigurationNodeSelectionType Type { get; }

    /// <summary>
    /// Whether the selection takes the folders of its kind under every user (all desktops, documents or pictures) rather
    /// than the node it stands at, which the entry tree then holds no settings for.
    /// </summary>
    public bool IncludeSubordinates => Type is ConfigurationNodeSelectionType.IncludeAllDesktops or ConfigurationNodeSelectionType.IncludeAllDocuments or ConfigurationNodeSelectionType.IncludeAllPictures;

    private (ConfigurationNodePath node, string selectionSetName, ConfigurationNodeSelectionType type) FromLiteral(string literal)
    {
        var captures = AtPathExclude.Parse(literal);
        if (captures != null)
            return (FromUriOrCurrentPlatform((string)captures["path"]), (string)captures["set"], ConfigurationNodeSelectionType.ExcludeNode);
        captures = AtPathInclude.Parse(literal);
        if (captures != null)
            return (FromUriOrCurrentPlatform((string)captures["path"]), (string)captures["set"], ConfigurationNodeSelectionType.IncludeNode);
        throw new FormatException();
    }

    public string ToLiteralParameter()
    {
        var action = Type switch
        {
            ConfigurationNodeSelectionType.IncludeNode => "include " + EnquoteIfNecessary(SelectionSetName),
            ConfigurationNodeSelectionType.ExcludeNode => "exclude " + EnquoteIfNecessary(SelectionSetName),
            _ => throw new ArgumentOutOfRangeException(),
        };
        return Node == null || Node.Length == 0 ? action : "at " + EnquoteIfNecessary(Node.ToPlatformOrUri()) + " " + action;
    }

    public bool Equals(ConfigurationNodeSelection other)
    {
        if (other == null) return false;
        return Node == other.Node && SelectionSetName == other.SelectionSetName && Type == other.Type;
    }

    public override bool Equals(object obj) => Equals(obj as ConfigurationNodeSelection);

    public override int GetHashCode() => Node.GetSafeHashCode() ^ SelectionSetName.GetSafeHashCode() ^ Type.GetHashCode();
}
