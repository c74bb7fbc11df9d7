using GalrozaOne.Core.Configuration.Stack;
using GalrozaOne.IO.FS9;
using GalrozaOne.Reflection;

namespace GalrozaOne.Agent.Configuration;

/// <summary>
/// The agent's own configuration file, in the machine's configuration directory: the bottom of the boot stack, read
/// with no account configured
/// </summary>
public class AgentFileConfigurationAccessorSource : TextConfigurationAccessorSource, IFileConfigurationAccessorSource
{
    /// <summary>
    /// The file name, in the configuration directory
    /// </summary>
    private const string FileName = "Agent.conf";

    /// <summary>
    /// Initializes a new instance of the <see cref="AgentFileConfigurationAccessorSource"/> class.
    /// </summary>
    public AgentFileConfigurationAccessorSource()
    {
        FileSystem = UnifiedFileSystem9.Local;
        ConfigurationPath = GetConfigurationPath();
    }

    /// <summary>
    /// The path of the agent's configuration file, in the product's configuration directory
    /// </summary>
    public static EntryPath GetConfigurationPath()
        => UnifiedFileSystem9.Local.AsService<ISpecialDirectoriesFileSystem9>()!.GetConfigurationDirectory() / FileName;

    /// <inheritdoc />
    public override string ID => ConfigurationPath.ToPlatformOrUri();

    /// <inheritdoc />
    public IFileSystem9 FileSystem { get; }

    /// <inheritdoc />
    public EntryPath ConfigurationPath { get; }

    /// <summary>
    /// The file's text, empty when it does not exist (yet)
    /// </summary>
    public string ReadContent() => FileSystem.Exists(ConfigurationPath) ? FileSystem.ReadText(ConfigurationPath) : "";

    /// <inheritdoc />
    protected override TextReader OpenRead() => new StringReader(ReadContent());

    /// <inheritdoc />
    protected override void Write()
    {
        // The content is rendered first, so no stream on the file stays open between two writes
        string content;
        using (var writer = new StringWriter())
        {
            Write(writer);
            content = writer.ToString();
        }
        if (ConfigurationPath.GetParent() is { } directory && !FileSystem.Exists(directory))
            FileSystem.CreateDirectory(directory);
        FileSystem.Write(ConfigurationPath, content);
    }
}
