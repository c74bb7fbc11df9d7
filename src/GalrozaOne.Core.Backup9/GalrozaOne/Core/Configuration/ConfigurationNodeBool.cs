/*
 * Holds a boolean setting at a configuration node path and uses that path as its configuration
 * key. It is built from a value directly or read from the literal "at «path» true|false", and
 * written back in that form; when the at clause is absent, the path is the root.
 */
using GalrozaOne.IO.FS9;
using GalrozaOne.Language;
using GalrozaOne.Utility;
using System.Globalization;

namespace GalrozaOne.Core.Configuration;

[System.ComponentModel.Description("at «path» true|false")]
public class ConfigurationNodeBool : ConfigurationNode, ILiteralParameter, GalrozaOne.Core.Configuration.Stack.IConfigurationKey<ConfigurationNodePath>
{
    /// <summary>
    /// Matches an optional path directive followed by whitespace, then true or false captured under
    /// "bool".
    /// </summary>
    private static readonly GalrozaOne.Language.Token AtPathBool = Token.N.AndMaybe(CacheQueryGrammar.PathDirective & Token.WS1N, 1, 0) & new GalrozaOne.Language.OrToken("~true", "~false").CaptureAs("bool");
    private readonly bool _value;

    public ConfigurationNodeBool(EntryPath node, bool value) : base(node)
    {
        _value = value;
    }

    protected ConfigurationNodeBool(string literal, System.Runtime.Serialization.StreamingContext streamingContext)
    {
        (Node, _value) = FromLiteral(literal);
    }

    public object ObjectConfigurationKey => TypedConfigurationKey;

    public ConfigurationNodePath TypedConfigurationKey => Node;

    public bool Value => _value;

    private (ConfigurationNodePath node, bool value) FromLiteral(string literal)
    {
        var captures = AtPathBool.Parse(literal);
        if (captures == null)
            throw new System.FormatException();
        var path = (string)captures["path"];
        // A missing path capture means the literal had no at clause, so the setting applies at the
        // root.
        var node = path == null ? ConfigurationNodePath.Root : FromUriOrCurrentPlatform(path);
        return (node, bool.Parse((string)captures["bool"]));
    }

    /// <summary>
    /// A zero-length (root) node drops the at clause, and the value is written as lowercase true or
    /// false.
    /// </summary>
    public string ToLiteralParameter() => (Node.Length == 0 ? "" : "at " + EnquoteIfNecessary(Node.ToPlatformOrUri()) + " ") + _value.ToString(CultureInfo.InvariantCulture).ToLower();
}
