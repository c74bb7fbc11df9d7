/*
 * Handles the backup agent's command line and then either runs an account or service-management
 * action or starts the long-running engine service. Main parses the switches and runs, in a fixed
 * order, account creation, cloud setup and install, upgrade or uninstall. If none of these ran, it
 * hands control to the service runner, which calls RunService with a stop handle. Creating an
 * account from a creation token first asks the server for the account's nodes, then registers the
 * new account with an encrypted, randomly generated authentication key. It stores the result in
 * the agent configuration and finally shares that key back to the creating account.
 */
using GalrozaOne.Agent;
using GalrozaOne.Agent.Configuration;
using GalrozaOne.CommandLine;
using GalrozaOne.Core;
using GalrozaOne.Core.Http;
using GalrozaOne.Core.Objects.Network;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Core.Security.Keyrings;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Security;
using GalrozaOne.IO.FS9.Transactions;
using GalrozaOne.Log;
using GalrozaOne.MetaAssembly;
using GalrozaOne.MetaAssembly.One;
using GalrozaOne.Reflection;
using GalrozaOne.Remoting;
using GalrozaOne.Security;
using GalrozaOne.Security.Certificates;
using GalrozaOne.Security.Cryptography.Asymmetric;
using GalrozaOne.Security.Secret;
using GalrozaOne.Server;
using GalrozaOne.Server.Client.Http;
using GalrozaOne.Server.Client.Unified;
using GalrozaOne.Server.Objects;
using GalrozaOne.SystemService;
using GalrozaOne.Text;
using GalrozaOne.Transactions;
using GalrozaOne.Utility;
using Microsoft.Win32;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Arguments = GalrozaOne.CommandLine.ArgumentsParser;
using ProcessUtility = GalrozaOne.Utility.ProcessUtility;

namespace GalrozaOne.Engine;

/// <summary>
/// The service application.
/// </summary>
public static partial class ServiceApplication
{
    /// <summary>
    /// Creates the account.
    /// </summary>
    /// <param name="account">The account.</param>
    /// <param name="password">The password.</param>
    /// <param name="createToken">The create token.</param>
    /// <param name="override">if set to <c>true</c> [override].</param>
    static void CreateAccount(string account, string password, string createToken, bool @override)
    {
        // A null or empty account leaves the configuration untouched, so no other argument is
        // looked at.
        if (account.IsNullOrEmpty())
            return;
        // don’t work if already configured
        account = Environment.ExpandEnvironmentVariables(account).ToLower();
        // The expanded, lower-cased name is split into a user part and a host part; the host part
        // later picks the server and is kept as a server override.
        var (userPart, hostPart) = AccountName.GetRawUserNameAndHost(account);
        // An existing account blocks setup unless override is set; with override the new setup
        // runs over it.
        if (!@override && AgentConfiguration.HasAccount())
        {
            Log9.WriteFailure($"There is already a configured account. Please override if you need to.");
            return;
        }
        // A creation token wins over a password; with neither, nothing is created and nothing is
        // logged.
        try
        {
            if (!createToken.IsNullOrEmpty())
                CreateAccountWithCreateToken(userPart, password, createToken, hostPart);
            else if (!password.IsNullOrEmpty())
                AgentConfiguration.SetupAccountWithPassword(userPart, password, hostPart);
        }
        catch (Exception)
        {   
            // Any failure from either setup path is reduced to this error line, so Main carries on
            // with its other switches.
            Log9.WriteError($"Can’t create account {account}");
        }
    }

    /// <summary>
    /// Creates the account with create token.
    /// </summary>
    /// <param name="account">The account.</param>
    /// <param name="password">The password.</param>
    /// <param name="createToken">The create token.</param>
    /// <param name="hostPart">The host part.</param>
    static void CreateAccountWithCreateToken(string account, string password, string createToken, string hostPart)
    {
        // Settings set on the agent below are persisted by the aggregate's Commit further down;
        // returning earlier leaves them unsaved.
        using var oneFactory = new OneFactory();
        using var aggregate = Aggregate.New();
        var agent = oneFactory.Get<AgentConfiguration>();
        var credential = new JwtCredential(createToken);
        // Each formatter that claims the name tries to parse it, and the first parse whose last
        // name part is not an empty string is used.
        var (userName, _) = AccountNameFormatter.FindParsers(account)
            .Select(p => new { Formatter = p, ParsedName = p.TryParse(account) })
            .Where(r => r.ParsedName != null && r.ParsedName.FullNameParts.LastOrDefault() != "")
            .Select(r => (r.ParsedName, r.Formatter))
            .Read().FirstOrDefault();
        // No formatter produced a usable name, so the account is not created.
        if (userName == default)
        {
            Log9.WriteError($"Can’t parse {account}");
            return;
        }
        // The admin credential is used here and in the next client, so server lookup and creation
        // run as the token's account.
        var nodes = GetServers(credential, hostPart, agent);
        // instance to connect to server
        using var api = PrilanixApi9Client.Create(new PrilanixApi9ClientParameters(credential, nodes), agent.PrilanixClientParameters);
        // no way to avoid creating a key
        var authKey = new AuthenticationKey(RandomGenerator.GenerateBytes(64).AsSpan(), "AuthKey");
        // now get the server key
        var serverPublicKey = X509CertificateSerializer.FromCert(api.AsService<ISecurityPrilanixApi9>().GetCertificate());
        // create new account
        var creation = !password.IsNullOrEmpty()
            ? new AccountCreation(new(authKey, null, true, true), false, nodes, new InSecret<string>(password, serverPublicKey), null, new InSecret<AuthenticationKey>(authKey, serverPublicKey))
            : new AccountCreation(new(authKey, null, true, true), false, nodes, null, null, new InSecret<AuthenticationKey>(authKey, serverPublicKey));
        // Creation runs under the admin credential; the two creation forms differ only in whether
        // an encrypted password is included.
        api.AsService<IAdministrationPrilanixApi9>().CreateDescendant3(creation, userName);
        // The account stays marked unconfirmed, with the new key stored beside it.
        agent.UnconfirmedAccount = userName;
        agent.AuthenticationKey = authKey;
        if (!hostPart.IsNullOrEmpty())
            agent.ServersOverride.Add(hostPart);
        // Commit comes before sharing, so if sharing throws, the agent settings are already saved.
        aggregate.Commit();
        // share the authentication key
        ShareCredentials(userName, authKey, credential.Account, nodes, agent.PrilanixClientParameters);
        // The log shows both the name as typed and the qualified name that was parsed from it.
        Log9.Write($"Account {account} (internal name {userName.QualifiedName}) created successfully");
    }

    /// <summary>
    /// Shares the credentials. This operation is performed by the newly created account,
    /// so that the administrator does not get an authentication key for this account.
    /// </summary>
    /// <param name="authAccount">The authentication account.</param>
    /// <param name="authKey">The authentication key.</param>
    /// <param name="withAccount">With account.</param>
    /// <param name="nodes">The nodes.</param>
    /// <param name="clientParameters">The client parameters.</param>
    static void ShareCredentials(AccountName authAccount, AuthenticationKey authKey, AccountName withAccount, ServerNodes nodes, PrilanixClientParameters clientParameters)
    {
        // The client signs in as the new account with its own key, not with the admin token.
        using var api = PrilanixApi9Client.Create(
            PrilanixApi9Client.TryLoadCoreAccount(nodes.ToArray(), authAccount, authKey, clientParameters),
            nodes, clientParameters);
        // The key's password is stored under "authkey" and shared with the token's account, the
        // one that asked for the creation.
        api.AsService<ISharePrilanixApi9>().ShareData("authkey", authKey.Password, withAccount);
    }

    /// <summary>
    /// Gets the servers.
    /// </summary>
    /// <param name="credential">The credential.</param>
    /// <param name="hostPart">The host part.</param>
    /// <param name="agent">The agent.</param>
    /// <returns></returns>
    private static ServerNodes GetServers(JwtCredential credential, string hostPart, AgentBootConfiguration agent)
    {
        // instance to connect to server
        // from brand or override
        var nodes = !hostPart.IsNullOrEmpty() ? new(ServerNode.FromServerName(hostPart).ToReadOnlySingleton()) : agent.BrandNodes;
        using var api = PrilanixApi9Client.Create(new PrilanixApi9ClientParameters(credential, nodes), agent.PrilanixClientParameters);
        // The server list for the token's account is expected as at most one entry; when none
        // comes back the result is null.
        return api.AsService<IAdministrationPrilanixApi9>().GetServers(credential.Account).SingleOrDefault()?.ServerNodes;
    }

    /// <summary>
    /// The real entry point
    /// </summary>
    public static void Main()
    {
        // Assembly resolution for the initial and embedded assemblies is set up before any other
        // engine type is touched.
        _ = AssemblyResolver.Setup(ResolveFlags.InitialAssembly | ResolveFlags.Embedded);

        // When the core check asks for a relaunch, this process stops here and runs nothing else.
        if (CoreCheck.Relaunch(out var exitCode))
            return;

        var install = new BoolParameter("install", "Installs the application as a service");
        var upgrade = new BoolParameter("upgrade", "Performs a post-upgrade operation");
        var serviceName = new StringParameter("service-name", "Sets service name", defaultValue: Configuration.Service.Name);
        var uninstall = new BoolParameter("uninstall", "Uninstalls the application as a service");
        var dependencies = new StringParameter("dependencies", "Additional dependencies", defaultValue: "");
        var pidPath = new StringParameter("pid", "Set PID path", defaultValue: "");
        var servicePath = new StringParameter("service-path", "Set service path");

        var account = new StringParameter("account", "Set account");
        var password = new StringParameter("password", "Set password");
        var createWithToken = new StringParameter("create-with-token", "Create a new account given creation token");
        var overrideAccount = new BoolParameter("override-account", "Overrides account when assigning or creating");
        var showHelp = new BoolParameter("help", "Shows help");
        var setupUrl = new BoolParameter("setup-url", "Shows setup url");
        var cloud = new BoolParameter("is-cloud", "Setup agent for cloud2cloud backup");
        // Every parameter must be in this collection to be parsed and to appear in the help text.
        var arguments = new Arguments {
            install, upgrade, uninstall, serviceName, dependencies, pidPath, servicePath, account, password, showHelp, setupUrl, createWithToken, overrideAccount, cloud,
        };
        arguments.Parse();
        // Help and the setup URL each end the run before any action runs.
        if (showHelp.Value)
        {
            Log9Utility.WriteSyntax("Galroza One Backup service", null, arguments, true);
            return;
        }
        if (setupUrl.Value)
        {
            ShowSetupUrl();
            return;
        }
        var executed = false;
        // A value of null means the switch was absent; an empty value counts as handled but
        // creates nothing, so the service still does not start.
        if (account.Value != null)
        {
            if (account.Value != "")
                CreateAccount(account.Value, password.Value, createWithToken.Value, overrideAccount.Value);
            executed = true;
        }
        if (cloud.Value)
        {
            SetupCloud();
            executed = true;
        }
        // Several actions can run in one call, for example creating an account and then installing
        // the service.
        if (install.Value || uninstall.Value || upgrade.Value)
        {
            ManageService(install.Value, upgrade.Value, dependencies.Value, serviceName.Value, servicePath.Value);
            executed = true;
        }
        // Running any action means the process exits instead of running as a service.
        if (executed)
            return;
        // The runner supplies the handle that signals a stop request to RunService.
        ServiceRunner.Instance.Run(h => RunService(h, pidPath.Value));
    }

    /// <summary>
    /// Runs the specified argument.
    /// </summary>
    /// <param name="stop">The service stop handle.</param>
    /// <param name="pidPath">The pid path.</param>
    private static void RunService(WaitHandle stop, string? pidPath)
    {
        try
        {
            var logBuffer = new LogBuffer();
            // One log buffer is shared by the log, the HTTP server and the engine, so all three
            // see the same entries.
            Log9.Register(logBuffer);
            using var httpServer = new AutoHttpServer(logBuffer);
            using var oneFactory = new OneFactory();
            // The engine is built by the factory, which is disposed once RunService returns.
            var engineServer = oneFactory.Create(() => new EngineServer(logBuffer, null, null, null, null, null, null));
            // write own PID if path is set

            using var writer = WritePid(pidPath);
            // Runs the engine with the stop handle and the HTTP server created above.
            engineServer.Run(stop, httpServer);
        }
        catch (Exception ex)
        {
            // Any exception is written out as a dump tagged "service" and is not rethrown.
            ProcessUtility.Dump(ex, "service");
        }
    }

    private static IDisposable? WritePid(string? pidPath)
    {
        // Without a path no PID file is written.
        if (pidPath.IsNullOrEmpty())
            return null;
        // UTF-8 without a byte order mark keeps the file as just the digits of the process id.
        var writer = new StreamWriter(UnifiedFileSystem9.Local.Create(pidPath), Encodings.UTF8NoBom);
        try
        {
            writer.Write(Environment.ProcessId);
            return null;
        }
        finally
        {
            // The writer is closed right after writing, so the file is complete before the engine
            // starts.
            writer.Dispose();
        }
    }

    private static void ManageService(bool install, bool upgrade, string dependencies, string serviceName, string servicePath)
    {
        using var oneFactory = new OneFactory();
        var serviceController = oneFactory.Get<IServiceController>();
        // Upgrade takes priority over install, and install over uninstall; with both install and
        // upgrade set, only a restart happens.
        if (upgrade)
        {
            UpgradeService(serviceName, serviceController);
        }
        else if (install)
        {
            InstallService(dependencies, serviceName, servicePath, serviceController);
        }
        else
        {
            // Main calls this only when one of the three switches is set, so this branch means
            // uninstall.
            UninstallService(serviceName, serviceController);
        }
    }

    private static void UpgradeService(string serviceName, IServiceController serviceController)
    {
        Log9.Write("Upgrading backup agent service...");
        // An upgrade restarts the existing service and does not reinstall it.
        serviceController.Restart(serviceName, true);
    }

    private static void UninstallService(string serviceName, IServiceController serviceController)
    {
        Log9.Write("Uninstalling backup agent service (this may take a moment)...");
        serviceController.Uninstall(serviceName);
    }

    private static void InstallService(string dependencies, string serviceName, string servicePath, IServiceController serviceController)
    {
        Log9.Write("Installing backup agent service...");
        // A null service path means the service is registered from this engine's own assembly
        // location.
        if (servicePath != null)
            Log9.WriteDebug("Installing backup agent service path " + servicePath);
        else
            Log9.WriteDebug("Installing backup agent service path " + typeof(ServiceAssembly).Assembly.Location);
        const string displayName = "Galroza One backup";
        const string description = "Galroza One backup engine";
        // Dependencies are separated by spaces, with empty parts dropped; "Tcpip  Dnscache" gives
        // two names and the default "" gives none.
        var dependencyNames = dependencies.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if (servicePath == null)
            serviceController.Install(serviceName, typeof(ServiceAssembly).Assembly, "", displayName, description, true, dependencyNames);
        else
            serviceController.Install(serviceName, servicePath, "", displayName, description, true, dependencyNames);
        // The service is started as soon as it is installed.
        serviceController.Start(serviceName, false);
    }
}
