/*
 * Parses and writes the literals of retention rules. A literal names an optional path, then either
 * "none" or a "remove after" clause with a "keep" clause. FromLiteral reads the literal with the
 * token grammar below and builds a RetentionRule through its fluent calls, and ToLiteralParameter
 * writes a literal back. The node path is the configuration key, so ConfigurationGroupedSets files
 * each instance under its path, and equality compares both the node and the rule.
 */
using GalrozaOne.Core.Backup.Rotation;
using GalrozaOne.Core.Configuration.Stack;
using GalrozaOne.IO.FS9;
using GalrozaOne.Language;
using GalrozaOne.Utility;
using System;
using System.Globalization;

namespace GalrozaOne.Core.Configuration;

/// <summary>
/// A retention rule of a path of the configuration (Configuration.Node.Retention), in the words of
/// <see cref="RetentionRule"/>; a path with no rule ("none") keeps an explicit empty retention.
/// </summary>
[System.ComponentModel.Description("[at «path»] remove after «n» hours|days|weeks keep every «n» hours|days|weeks | [at «path»] remove after «n» hours|days|weeks keep none | [at «path»] none")]
public class ConfigurationNodeRetention : ConfigurationNode, ILiteralParameter, IConfigurationKey<ConfigurationNodePath>, IEquatable<ConfigurationNodeRetention>
{
    /// <summary>
    /// The value captured is the unit word itself, "hours", "days" or "weeks", stored under the
    /// given name; the switches in FromLiteral match on these same words.
    /// </summary>
    private static Token Unit(string name) =>
        ((Token)"~hours").CaptureAsValue("hours", name) | ((Token)"~days").CaptureAsValue("days", name) | ((Token)"~weeks").CaptureAsValue("weeks", name);

    private static readonly Token After = (Token)"~remove" > (Token)"~after" > Token.Text.KeepCaptureAs("after") > Unit("afterUnit");
    /// <summary>
    /// "keep none" stores the value "none" under everyUnit and captures no "every" number, so
    /// FromLiteral must test everyUnit before it parses "every".
    /// </summary>
    private static readonly Token Keep = (Token)"~keep" > (((Token)"~none").CaptureAsValue("none", "everyUnit") | (Token)"~every" > Token.Text.KeepCaptureAs("every") > Unit("everyUnit"));
    /// <summary>
    /// The "at «path»" directive and the whitespace after it are optional; a bare "none" stores a
    /// "none" capture, which FromLiteral reads as an explicit empty retention.
    /// </summary>
    private static readonly Token AtPathRetention = Token.N.AndMaybe(CacheQueryGrammar.PathDirective & Token.WS1N, 1, 0)
        & ((After > Keep) | ((Token)"~none").CaptureAsValue("none", "none"));

    public ConfigurationNodeRetention(ConfigurationNodePath node, RetentionRule? value) : base(node)
    {
        Value = value;
    }

    protected ConfigurationNodeRetention(string literal, System.Runtime.Serialization.StreamingContext streamingContext)
    {
        (Node, Value) = FromLiteral(literal);
    }

    /// <summary>
    /// The default retention: no rule on any path.
    /// </summary>
    public static ConfigurationGroupedSets<ConfigurationNodePath, ConfigurationNodeRetention> Default => new();

    /// <summary>
    /// The rule, or null for an explicit empty retention.
    /// </summary>
    public RetentionRule? Value { get; }

    /// <summary>
    /// The path, as its string value.
    /// </summary>
    public string Path => EntryPath.FromUriOrCurrentPlatform(Node.ToPlatformOrUri())?.StringValue;

    public object ObjectConfigurationKey => TypedConfigurationKey;

    public ConfigurationNodePath TypedConfigurationKey => Node;

    private (ConfigurationNodePath node, RetentionRule? value) FromLiteral(string literal)
    {
        var captures = AtPathRetention.Parse(literal);
        if (captures == null)
            throw new FormatException();
        var path = (string)captures["path"];
        // A literal with no "at" directive applies to the root node.
        var node = path == null ? ConfigurationNodePath.Root : FromUriOrCurrentPlatform(path);
        if (captures["none"] != null)
            return (node, null);
        var after = int.Parse((string)captures["after"], CultureInfo.InvariantCulture);
        // The grammar allows only the three unit words, so the default arm handles "hours". For
        // example, "remove after 30 days keep every 1 weeks" gives
        // RemoveAfterDays(30).KeepEveryWeeks(1).
        var rule = (string)captures["afterUnit"] switch
        {
            "weeks" => RetentionRule.RemoveAfterWeeks(after),
            "days" => RetentionRule.RemoveAfterDays(after),
            _ => RetentionRule.RemoveAfterHours(after),
        };
        if ((string)captures["everyUnit"] == "none")
            return (node, rule.KeepNone());
        var every = int.Parse((string)captures["every"], CultureInfo.InvariantCulture);
        return (node, (string)captures["everyUnit"] switch
        {
            "weeks" => rule.KeepEveryWeeks(every),
            "days" => rule.KeepEveryDays(every),
            _ => rule.KeepEveryHours(every),
        });
    }

    public string ToLiteralParameter()
    {
        // The root node gets no "at" prefix, so FromLiteral reads the literal back as the root.
        var prefix = Node.Length == 0 ? "" : "at " + EnquoteIfNecessary(Node.ToPlatformOrUri()) + " ";
        if (Value == null)
            return prefix + "none";
        // Weeks are checked before days and days before hours; a rule with none of them set is
        // written as "0 hours".
        var after = Value.AfterWeeks is { } weeks ? $"{weeks} weeks" : Value.AfterDays is { } days ? $"{days} days" : $"{Value.AfterHours ?? 0} hours";
        // keeping none is stored as an interval of zero hours
        var keep = Value.EveryWeeks is { } everyWeeks ? $"every {everyWeeks} weeks"
            : Value.EveryDays is { } everyDays ? $"every {everyDays} days"
            : Value.EveryHours is null or 0 ? "none" : $"every {Value.EveryHours} hours";
        return prefix + "remove after " + after + " keep " + keep;
    }

    public bool Equals(ConfigurationNodeRetention other)
    {
        if (other == null) return false;
        // The static Equals also accepts two null rules, so two explicit empty retentions on the
        // same node are equal.
        return Node == other.Node && Equals(Value, other.Value);
    }

    public override bool Equals(object obj) => Equals(obj as ConfigurationNodeRetention);

    public override int GetHashCode() => Node.GetHashCode() ^ Value.GetSafeHashCode();
}
