using GalrozaOne.Core.Configuration;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.IO.FS9;
using GalrozaOne.Server.Client.Http;

// ReSharper disable once CheckNamespace
namespace GalrozaOne.Server.Strategy;

/// <summary>
/// A files' accessor which writes to <c>BackupAgent[PS].conf</c> file
/// </summary>
public class AccountKeyringsFileConfigurationAccessorSource : KeyringsFileConfigurationAccessorSource
{
    /// <summary>
    /// The relative path names the same file as the one passed to the base constructor, so both
    /// must be changed together.
    /// </summary>
    private readonly EntryPath _coreAgentEntryPath = EntryPath.Relative("BackupAgent[PS].conf");

    /// <summary>
    /// Initializes a new instance of the <see cref="AccountKeyringsFileConfigurationAccessorSource" /> class.
    /// </summary>
    /// <param name="coreAccountConfiguration">The core account configuration.</param>
    /// <param name="accountName">The account.</param>
    /// <param name="parameters">The HTTP client parameters.</param>
    /// <param name="writeFileSystem">The write file system.</param>
    /// <param name="serviceProvider">The service provider.</param>
    public AccountKeyringsFileConfigurationAccessorSource(ICoreAccountConfiguration coreAccountConfiguration, AccountName accountName, PrilanixClientParameters parameters, IFileSystem9? writeFileSystem = null, IServiceProvider? serviceProvider = null)
        : base(coreAccountConfiguration, accountName, "BackupAgent[PS].conf", parameters, writeFileSystem, serviceProvider)
    {
    }

    /// <inheritdoc />
    public override EntryPath ConfigurationPath => _coreAgentEntryPath;
}
