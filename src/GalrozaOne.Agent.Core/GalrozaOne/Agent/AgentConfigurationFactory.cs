/*
 * Builds the agent's configuration objects at startup. A file-based stack first yields an
 * AgentBootConfiguration, whose client parameters feed the strategy and account-keyring sources.
 * Those sources, the embedded Top, Bottom and Debug sources and a mirror over the local file
 * source are layered onto that stack. The result is a second stack, from which six typed
 * configuration views are built and returned together with the stack and the strategy source. Each
 * write reported by the mirror source is passed to LogBootConfigurationChange, which sends an
 * event through a client created from the boot configuration.
 */
using GalrozaOne.Agent.Configuration;
using GalrozaOne.Core;
using GalrozaOne.Core.Configuration;
using GalrozaOne.Core.Configuration.Stack;
using GalrozaOne.Core.Log;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Core.Strategy;
using GalrozaOne.Core.Values;
using GalrozaOne.Dimensional;
using GalrozaOne.Log;
using GalrozaOne.MetaAssembly.One;
using GalrozaOne.Reflection;
using GalrozaOne.Server;
using GalrozaOne.Server.Strategy;
using GalrozaOne.Utility;
using JetBrains.Annotations;
using System.Diagnostics;

namespace GalrozaOne.Agent;

/// <summary>
/// <see cref="AgentConfiguration"/> (and others) provider
/// </summary>
[UsedImplicitly]
public class AgentConfigurationFactory : SingletonsSubFactory
{
    /// <inheritdoc />
    protected override IEnumerable<object> LoadConfigurationInstances()
    {
        Log9.WriteDebug("Registering core configuration");

        // The local file source is created once and used twice: as the base of the boot stack and
        // as the local side of the mirror source below.
        var accessorSource = new AgentFileConfigurationAccessorSource();
        var fileConfigurationStack = ConfigurationStack.FromSources(accessorSource);
        // The boot configuration must exist before the other sources, because they take it and its
        // client parameters as constructor arguments.
        var agentBootConfiguration = new AgentBootConfiguration(fileConfigurationStack);

        var strategyConfigurationSource = new AgentStrategiesConfigurationSource(agentBootConfiguration, agentBootConfiguration.PrilanixClientParameters);
        var embeddedConfigurationSourceTop = new EmbeddedConfigurationSource("Top");
        var accountKeyringsFileConfigurationAccessorSource = new AccountKeyringsFileConfigurationAccessorSource(agentBootConfiguration, null, agentBootConfiguration.PrilanixClientParameters);
        var embeddedConfigurationSourceBottom = new EmbeddedConfigurationSource("Bottom");
        // The named flags enable reading from the local machine and local user targets and disable
        // writing to both.
        var mirrorFileConfigurationAccessorSource = new MirrorFileConfigurationAccessorSource(accessorSource, accountKeyringsFileConfigurationAccessorSource, fromLocalMachine: true, fromLocalUser: true, toLocalMachine: false, toLocalUser: false);
        // The lambda captures the boot configuration, so every FileWritten event is logged against
        // the core account that configuration reports at the time the file is written.
        mirrorFileConfigurationAccessorSource.FileWritten += (_, e) => LogBootConfigurationChange(agentBootConfiguration, e.OldContent, e.NewContent, e.FromLocal);
        EmbeddedConfigurationSource? embeddedConfigurationSourceDebug = null;
        // Because the target method is marked Conditional("DEBUG"), builds without the DEBUG
        // symbol drop this call entirely, and the variable keeps its null value.
        AddDebugConfigurationSource(ref embeddedConfigurationSourceDebug);
        // The new sources are added to the boot file stack in the order listed, with Debug last.
        var configurationStack = fileConfigurationStack.WithNewSources(new IConfigurationSource[]
        {
            embeddedConfigurationSourceTop,
            strategyConfigurationSource,
            mirrorFileConfigurationAccessorSource,
            embeddedConfigurationSourceBottom,
            embeddedConfigurationSourceDebug!,
        });

        var brandingConfiguration = new BrandingConfiguration(configurationStack);
        var presentationConfiguration = new PresentationConfiguration(configurationStack);
        var agentConfiguration = new AgentConfiguration(configurationStack);
        var accountConfiguration = new AccountConfiguration(configurationStack);
        var reportConfiguration = new ReportConfiguration(configurationStack);
        var accessControlConfiguration = new AccessControlConfiguration(configurationStack);

        // The stack and the strategy source are returned alongside the six views, so all eight
        // objects are provided by this factory.
        return new object[]
        {
            configurationStack,
            brandingConfiguration,
            presentationConfiguration,
            agentConfiguration,
            accountConfiguration,
            reportConfiguration,
            accessControlConfiguration,
            strategyConfigurationSource
        };
    }

    /// <summary>
    /// Adds debug configuration source.
    /// </summary>
    /// <param name="debugSource">The debug source.</param>
    [Conditional("DEBUG")]
    private static void AddDebugConfigurationSource(ref EmbeddedConfigurationSource? debugSource)
    {
        debugSource = new EmbeddedConfigurationSource("Debug");
    }

    /// <summary>
    /// Logs the boot configuration change.
    /// </summary>
    /// <param name="agentBootConfiguration">The agent boot configuration.</param>
    /// <param name="oldContent">Content of the old.</param>
    /// <param name="newContent">Content of the new.</param>
    /// <param name="fromLocal">if set to <c>true</c> [from local].</param>
    private static void LogBootConfigurationChange(AgentBootConfiguration? agentBootConfiguration, string? oldContent, string? newContent, bool fromLocal)
    {
        // not available during setup
        var coreAccount = agentBootConfiguration?.CoreAccount;
        // The boot configuration can be null, or it can have no core account. In either case the
        // method returns and nothing is written.
        if (coreAccount == null)
            return;

        // can't use proper logging mechanism because here, configuration is still not loaded, etc...
        var log9Entry = (fromLocal ? CoreEvent9.AdministrationConfigurationAgentLocal : CoreEvent9.AdministrationConfigurationAgentServer).GetLog9Entry()
            .WithValue(GalrozaOne.Core.ValueInstance.Account, coreAccount.AccountName)
            .WithValue("old", oldContent==null?null:AnyValue.FromString(oldContent))
            .WithValue("new", newContent==null?null:AnyValue.FromString(newContent));
        // The using block disposes the client right after the single entry is written, so each
        // logged change opens its own client.
        using (var prilanixApi9Client = agentBootConfiguration!.CreatePrilanixApi9Client(null))
            prilanixApi9Client.AsService<IDataPrilanixApi9>().WriteData(log9Entry.ToSingleton());
    }
}
