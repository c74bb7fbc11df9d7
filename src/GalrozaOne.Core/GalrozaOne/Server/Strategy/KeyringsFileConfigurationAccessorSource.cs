using GalrozaOne.Core.Configuration;
using GalrozaOne.Core.Configuration.Stack;
using GalrozaOne.Core.Objects.Network;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Exceptions;
using GalrozaOne.IO.FS9.Transactions;
using GalrozaOne.Reflection;
using GalrozaOne.Server.Cache;
using GalrozaOne.Server.Client.Http;
using GalrozaOne.Server.Client.Unified;
using GalrozaOne.Server.Objects;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;

namespace GalrozaOne.Server.Strategy;

/// <summary>
/// Configuration source based on the single-account configuration file
/// </summary>
/// <seealso cref="GalrozaOne.Core.Configuration.Stack.IFileConfigurationAccessorSource" />
public class KeyringsFileConfigurationAccessorSource : TextConfigurationAccessorSource, IFileConfigurationAccessorSource
{
    /// <summary>
    /// The lock
    /// </summary>
    private readonly object _lock = new();

    /// <summary>
    /// The core account configuration
    /// </summary>
    private readonly ICoreAccountConfiguration _coreAccountConfiguration;
    /// <summary>
    /// The account name
    /// </summary>
    private readonly AccountName _accountName;
    /// <summary>
    /// The client parameters
    /// </summary>
    private readonly PrilanixClientParameters _parameters;
    /// <summary>
    /// The service provider
    /// </summary>
    private readonly IServiceProvider? _serviceProvider;

    /// <summary>
    /// The account nodes cache
    /// </summary>
    private AdministrationCache<AccountNodes>? _accountNodesCache;
    /// <summary>
    /// The reset file system
    /// </summary>
    private bool _resetFileSystem;
    /// <summary>
    /// The file system
    /// </summary>
    private IFileSystem9? _fileSystem;
    /// <summary>
    /// The write file system, to avoid anoying – but otherwise needed – reconnection
    /// </summary>
    private IFileSystem9? _writeFileSystem;

    /// <summary>
    /// The path
    /// </summary>
    private readonly EntryPath _path;

    /// <summary>
    /// Initializes a new instance of the <see cref="KeyringsFileConfigurationAccessorSource"/> class.
    /// </summary>
    /// <param name="coreAccountConfiguration">The core account configuration.</param>
    /// <param name="accountName">Name of the account.</param>
    /// <param name="fileName">Name of the file.</param>
    /// <param name="parameters">The parameters.</param>
    /// <param name="writeFileSystem">The write file system.</param>
    /// <param name="serviceProvider">The service provider.</param>
    public KeyringsFileConfigurationAccessorSource(ICoreAccountConfiguration coreAccountConfiguration, AccountName accountName, string fileName,
        PrilanixClientParameters parameters,
        IFileSystem9? writeFileSystem, IServiceProvider? serviceProvider = null)
    {
        // Relative path, resolved inside the account's keyrings file system rather than on the
        // local disk.
        _path = EntryPath.Relative(fileName);
        _coreAccountConfiguration = coreAccountConfiguration;
        _accountName = accountName;
        _parameters = parameters;
        _writeFileSystem = writeFileSystem;
        _serviceProvider = serviceProvider;
        // Watch for account nodes changes, as this might influence the chosen provider
        _coreAccountConfiguration.ChangeNotification.Add(CoreAccountConfigurationChanged);
    }

    /// <summary>
    /// Gets account nodes (probably retrieved from the server).
    /// </summary>
    /// <returns></returns>
    private AdministrationCache<AccountNodes> GetAccountNodesCache()
    {
        // Built lazily and set back to null when the core account settings change, so the next
        // call rebuilds it with the current account and server nodes.
        return _accountNodesCache ??= CreateAccountNodesCache();
    }

    /// <summary>
    /// Identifies the configuration source.
    /// This should be a (quite) human-readable ID, and it might contain URL-like data.
    /// </summary>
    public override string ID => ConfigurationPath.ToPlatformOrUri();

    /// <summary>
    /// Gets the file system.
    /// </summary>
    /// <value>
    /// The file system.
    /// </value>
    public IFileSystem9 FileSystem => _fileSystem ??= GetFileSystem();

    /// <summary>
    /// Gets the configuration path.
    /// </summary>
    /// <value>
    /// The configuration file path.
    /// </value>
    public virtual EntryPath ConfigurationPath => _path;

    /// <summary>
    /// Creates the administration cache.
    /// </summary>
    /// <returns></returns>
    [SuppressMessage("csharpsquid", "S1643", Justification = "The confusion never happens")]
    private AdministrationCache<AccountNodes> CreateAccountNodesCache()
        => new(
            accountName =>
            {
                // A short-lived client per cache fill; it is disposed once the server list is
                // returned.
                using var client = PrilanixApi9Client.Create(_coreAccountConfiguration.CoreAccount,
                    _coreAccountConfiguration.CoreAccountServerNodes, _parameters, _serviceProvider, false);
                // InheritWithSelf asks for the nodes of this account as well as the ones it
                // inherits.
                return client.AsService<IAdministrationPrilanixApi9>()
                    .GetServers(accountName, RequestedAccountRelation.SelfAndAncestors);
            },
            accountNode => accountNode.AccountName);

    /// <summary>
    /// Handles the <see cref="ICoreAccountConfiguration.CoreAccount"/> and <see cref="ICoreAccountConfiguration.CoreAccountServerNodes"/> change.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="args">The <see cref="ConfigurationStackChangeEventArgs"/> instance containing the event data.</param>
    private void CoreAccountConfigurationChanged(object sender, ConfigurationStackChangeEventArgs args)
    {
        // Dropping the cache makes the next read query the server list again with the new core
        // account and nodes.
        _accountNodesCache = null;
        CloseFileSystem();
    }

    /// <summary>
    /// Reloads this instance.
    /// </summary>
    public override void Reload()
    {
        // Refresh the parameters, qwithout which the source might be useless
        CloseFileSystem();
        // Runs before the base reload, so the write file system is already released when the
        // reload happens.
        base.Reload();
    }

    /// <summary>
    /// Opens the file for read.
    /// </summary>
    /// <returns></returns>
    protected override TextReader OpenRead()
    {
        var accountNodes = _coreAccountConfiguration.CoreAccountServerNodes;
        // Null when the cache has no entry for this account; like a single cluster that includes a
        // local node, that case reads from localhost. No account name is the client's own account.
        var accountNodesSource = GetAccountNodesCache()[_accountName ?? _coreAccountConfiguration.CoreAccount.AccountName];
        var localNodes = accountNodesSource?.ServerNodes.Where(e => e.IsLocal()).ToArray();
        // already local, just keep it that way (the local nodes, on their own port)
        if (accountNodesSource == null
            || accountNodesSource.SingleCluster && localNodes!.Length > 0)
            accountNodes = new ServerNodes(localNodes is { Length: > 0 } ? localNodes : [ServerNode.FromServerName("localhost")]);

        // A new client per read, so a change of nodes between reads takes effect without any
        // reset.
        using var client = PrilanixApi9Client.Create(_coreAccountConfiguration.CoreAccount, accountNodes, _parameters, _serviceProvider, false);
        // The file system is disposed on return; only the stream opened from it is handed to the
        // reader.
        using var coreAccountServerNodesFileSystem = client.WithReplication(GalrozaOne.Server.Client.Unified.PrilanixApi9ClientReplication.Optimistic).TryOpenFileSystem<IKeyringsPrilanixApi9>(_accountName);
        try
        {
            // The returned reader owns the opened stream; disposing the reader closes it.
            return new StreamReader(coreAccountServerNodesFileSystem.Open(ConfigurationPath, access: EntryAccess.Read));
        }
        catch (FileSystem9EntryNotFoundException)
        {
            // Issue: the configuration file might not exist yet
            // In filesystems it is common to return an empty file instead of NotFound
            return new StringReader("");
        }
    }

    /// <inheritdoc />
    protected override void Write()
    {
        /* REMINDER: streams MUST NOT be kept alive, as they might lock the opened file, as a result
         * blocking the SECOND write
         */
        string value;
        // The whole configuration is rendered to a string first, so no stream is open on the file
        // while it is written.
        using (var writer = new StringWriter())
        {
            Write(writer);
            value = writer.ToString();
        }

        // An injected write file system takes precedence and is not disposed here; only
        // CloseFileSystem releases it.
        if (_writeFileSystem != null)
        {
            _writeFileSystem.Write(ConfigurationPath, value);
            // does not make sense to close that one
            return;
        }

        // Without an injected file system, a client is created per write against the configured
        // core nodes, with no localhost fallback as in OpenRead.
        using var client = PrilanixApi9Client.Create(_coreAccountConfiguration.CoreAccount,
            _coreAccountConfiguration.CoreAccountServerNodes,
            _parameters, _serviceProvider, false);
        using var coreAccountServerNodesFileSystem =
            client.WithReplication(PrilanixApi9ClientReplication.Optimistic).TryOpenFileSystem<IKeyringsPrilanixApi9>(_accountName);
        // One write with the full content, so nothing is left open once the client and file system
        // are disposed.
        coreAccountServerNodesFileSystem.Write(ConfigurationPath, value);
    }

    /// <summary>
    /// Gets the file system.
    /// </summary>
    /// <returns></returns>
    private IFileSystem9 GetFileSystem()
    {
        using var client = PrilanixApi9Client.Create(_coreAccountConfiguration.CoreAccount,
            _coreAccountConfiguration.CoreAccountServerNodes,
            _parameters, _serviceProvider, false);
        // The file system is returned and kept, while the client that opened it is disposed at the
        // end of this method.
        return client.WithReplication(PrilanixApi9ClientReplication.Optimistic).TryOpenFileSystem<IKeyringsPrilanixApi9>(_accountName);
    }

    /// <summary>
    /// Closes the file system.
    /// There needs to be a new connection, specifically for the configuration
    /// </summary>
    private void CloseFileSystem()
    {
        // The lock keeps concurrent callers, such as the change notification and Reload, from
        // disposing the same file system twice.
        lock (_lock)
        {
            // Nothing is released unless the reset flag is set; the flag is cleared together with
            // the disposal.
            if (!_resetFileSystem)
                return;
            _writeFileSystem?.Dispose();
            _writeFileSystem = null;
            _resetFileSystem = false;
        }
    }
}
