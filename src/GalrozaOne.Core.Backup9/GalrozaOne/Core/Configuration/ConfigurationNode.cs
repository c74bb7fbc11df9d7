/*
 * Base for configuration items tied to a node path, which subclasses set through a constructor or
 * the init accessor. Literal path text is read by URI or current-platform rules, then refined by a
 * unified file system.
 */
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Security;

namespace GalrozaOne.Core.Configuration;

/// <seealso cref="GalrozaOne.Core.Configuration.ConfigurationItem" />
public abstract class ConfigurationNode : ConfigurationItem
{
    private readonly IFileSystem9 EntryParser = UnifiedFileSystem9.CreateUnified(null, null, null, null);

    protected ConfigurationNode(ConfigurationNodePath node)
    {
        Node = node;
    }

    protected ConfigurationNode()
    {
    }

    /// <summary>
    /// Gets the node.
    /// </summary>
    /// <value>
    /// The node.
    /// </value>
    public ConfigurationNodePath Node { get; protected init; }

    protected ConfigurationNodePath FromUriOrCurrentPlatform(string literalPath)
    {
        var parsed = GalrozaOne.IO.FS9.EntryPath.FromUriOrCurrentPlatform(literalPath);
        if (parsed == null)
            return null;
        // When the file system yields no refined path, the plain parsed one is kept.
        return EntryParser.TryParse(parsed, false) ?? parsed;
    }
}
