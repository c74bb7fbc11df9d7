/*
 * Registers the agent's configuration and default service implementations with an abstract
 * factory. Register first calls RegisterConfiguration, then maps the core API, the update
 * provider, the schedule provider and the HTTP identity provider to their types, logging and
 * rethrowing any failure. Configuration is built in two stages. A boot stack reads only the local
 * file, and a main stack adds strategy sources and a mirrored file and keyring source that are
 * built from the boot configuration. Each file write through the mirror source is sent as a log
 * entry to the Prilanix data API when a core account is set.
 */
using GalrozaOne.Agent.Configuration;
using GalrozaOne.Updater;
using GalrozaOne.Backup.Api;
using GalrozaOne.Backup.Core;
using GalrozaOne.Core;
using GalrozaOne.Core.Configuration;
using GalrozaOne.Core.Configuration.Stack;
using GalrozaOne.Core.Log;
using GalrozaOne.Core.Scheduler;
using GalrozaOne.Core.Strategy;
using GalrozaOne.Core.Values;
using GalrozaOne.Log;
using GalrozaOne.MetaAssembly;
using GalrozaOne.Net;
using GalrozaOne.Server;
using GalrozaOne.Server.Client;
using GalrozaOne.Server.Strategy;
using GalrozaOne.Utility;
using JetBrains.Annotations;

namespace GalrozaOne.Agent;

/// <summary>
/// Service registration
/// </summary>
public static class AgentCoreFactory
{
    /// <summary>
    /// Registers the core API.
    /// </summary>
    /// <param name="abstractFactory">The abstract factory.</param>
    [UsedImplicitly]
    public static void Register([NotNull] IAbstractFactory abstractFactory)
    {
        // Any failure, including one from building configuration, is logged with its full text and
        // rethrown with `throw;`, so the caller still sees setup fail with the original stack
        // trace.
        try
        {
            RegisterConfiguration(abstractFactory);
            Log9.WriteDebug("Registering core API");
            abstractFactory.RegisterDefaultImplementation<IAgentCoreApi9, AgentCoreApi>();
            // It is registered under its own class rather than an interface, so consumers resolve
            // it by that class.
            abstractFactory.RegisterDefaultImplementation<ApplicationUpdateProvider, ApplicationUpdateProvider>();
            // the engine is the scheduler: it asks the agent for the schedules that the configuration holds
            abstractFactory.RegisterDefaultImplementation<IBackupScheduleProvider, ScheduleProvider>();
            abstractFactory.RegisterDefaultImplementation<GalrozaOne.Core.Net.Http.Security.IHttpIdentityProvider, FiberHttpIdentityProvider>();
        }
        catch (Exception ex)
        {
            Log9.WriteError($"Unhandled exception in agent core setup: {ex}");
            throw;
        }
    }

    /// <summary>
    /// Registers the configuration.
    /// </summary>
    /// <param name="abstractFactory">The abstract factory.</param>
    public static void RegisterConfiguration([NotNull] IAbstractFactory abstractFactory)
    {
        Log9.WriteDebug("Registering core configuration");
        var agentFileConfigurationAccessorSource = new AgentFileConfigurationAccessorSource();
        // The boot stack holds only the local file source, so AgentBootConfiguration can be read
        // before the strategy and keyring sources exist; those sources need its Prilanix client
        // parameters and account.
        var configurationStack = ConfigurationStack.FromSources(agentFileConfigurationAccessorSource);
        // This boot configuration reads only the local file stack, and it is also what the later
        // sources and the write handler use for the Prilanix client parameters and core account.
        var agentBootConfiguration = new AgentBootConfiguration(configurationStack);

        var agentStrategiesConfigurationSource = new AgentStrategiesConfigurationSource(agentBootConfiguration, agentBootConfiguration.PrilanixClientParameters);
        var accountKeyringsFileConfigurationAccessorSource = new AccountKeyringsFileConfigurationAccessorSource(agentBootConfiguration, null, agentBootConfiguration.PrilanixClientParameters);
        // The mirror combines the local file source with the keyring source and is built with its
        // backup and copy-on-write options switched on.
        var mirrorFileConfigurationAccessorSource = new MirrorFileConfigurationAccessorSource(agentFileConfigurationAccessorSource, accountKeyringsFileConfigurationAccessorSource, createBackup: true, copyOnWrite: true);
        // The handler captures agentBootConfiguration, and each write passes on the old content,
        // the new content and whether the change was local.
        mirrorFileConfigurationAccessorSource.FileWritten += (_, e) =>
        {
            SendUpdatedConfigFile(agentBootConfiguration, e.OldContent, e.NewContent, e.FromLocal);
        };

        // The boot stack's sources are kept, and the strategy and mirror sources are added, to
        // give the stack that every configuration object below reads.
        var mainConfigurationStack = configurationStack.WithNewSources(agentStrategiesConfigurationSource, mirrorFileConfigurationAccessorSource);

        var brandingConfiguration = new BrandingConfiguration(mainConfigurationStack);
        var presentationConfiguration = new PresentationConfiguration(mainConfigurationStack);
        var agentConfiguration = new AgentConfiguration(mainConfigurationStack);
        var accountConfiguration = new AccountConfiguration(mainConfigurationStack);
        var reportConfiguration = new ReportConfiguration(mainConfigurationStack);
        var accessControlConfiguration = new AccessControlConfiguration(mainConfigurationStack);

        abstractFactory.Register(mainConfigurationStack);
        abstractFactory.Register(presentationConfiguration);
        abstractFactory.Register(agentConfiguration);
        // The same AgentConfiguration instance is also registered as AgentBootConfiguration,
        // INetworkConfiguration, ICoreAccountConfiguration and IBackupScheduleConfiguration. All
        // of them therefore resolve to one object over the main stack, not to the boot-only
        // instance built above.
        abstractFactory.Register<AgentBootConfiguration>(agentConfiguration);
        abstractFactory.Register(brandingConfiguration);
        // The cast registers the same branding object under its BrandingBootConfiguration type as
        // well.
        abstractFactory.Register((BrandingBootConfiguration)brandingConfiguration);
        abstractFactory.Register<IStrategiesConfigurationSources>(agentStrategiesConfigurationSource);
        abstractFactory.Register<INetworkConfiguration>(agentConfiguration);
        abstractFactory.Register<ICoreAccountConfiguration>(agentConfiguration);
        abstractFactory.Register<GalrozaOne.Core.Scheduler.IBackupScheduleConfiguration>(agentConfiguration);
        abstractFactory.Register(accountConfiguration);
        abstractFactory.Register(reportConfiguration);
        abstractFactory.Register(accessControlConfiguration);
    }

    /// <summary>
    /// Sends the updated configuration file.
    /// </summary>
    /// <param name="agentBootConfiguration">The agent boot configuration.</param>
    /// <param name="oldContent">The old content.</param>
    /// <param name="newContent">The new content.</param>
    /// <param name="fromLocal">if set to <c>true</c> [was local change] (rather than being changed from another agent).</param>
    private static void SendUpdatedConfigFile([NotNull] AgentBootConfiguration agentBootConfiguration, [CanBeNull] string? oldContent, [CanBeNull] string? newContent, bool fromLocal)
    {
        // Without a core account there is no target for the upload, so the change is not reported
        // at all.
        var coreAccount = agentBootConfiguration.CoreAccount;
        if (coreAccount != null)
        {
            // fromLocal selects which of two events is logged: the local one when true, the server
            // one otherwise.
            var evt = fromLocal ? CoreEvent9.AdministrationConfigurationAgentLocal : CoreEvent9.AdministrationConfigurationAgentServer;
            // A null old or new content is stored as a null value, not as an empty string.
            var log = evt.GetLog9Entry()
                .WithValue(GalrozaOne.Core.ValueInstance.Account, (AccountNameValue)coreAccount.AccountName)
                .WithValue("old", oldContent == null ? null : Dimensional.AnyValue.FromString(oldContent))
                .WithValue("new", newContent == null ? null : Dimensional.AnyValue.FromString(newContent));
            // A client is obtained on every write from the account and the boot client parameters,
            // and the entry is sent as a one-element collection.
            PrilanixApiClient.Get<IDataPrilanixApi9>(coreAccount, agentBootConfiguration.PrilanixClientParameters)
                .WriteData(log.ToSingleton());
        }
    }
}
