/*
 * Builds the local core API from one extension call: a transfer session provider is made from part
 * of the settings, then passed with all remaining configuration and the factory itself to a
 * RemoteCoreApi.
 */
using GalrozaOne.Backup.Api;
using GalrozaOne.Core.Backup9.Session;
using GalrozaOne.MetaAssembly.One;
using GalrozaOne.Server.Client.Http;
using GalrozaOne.Core.Configuration;
using GalrozaOne.Core.Strategy;
using GalrozaOne.Core.Configuration.Stack;
using GalrozaOne.Security.Credentials;
using GalrozaOne.Security.Credentials.Universal;

namespace GalrozaOne.Core;

/// <summary>
/// Helpers to instantiate Core APIs.
/// </summary>
public static class CoreFactory
{
    /// <summary>
    /// Creates an ILocalCoreApi9.
    /// </summary>
    public static ILocalCoreApi9 CreateLocalCoreApi9(this IOneFactory oneFactory, PrilanixClientParameters parameters, INetworkConfiguration networkConfiguration, ICoreAccountConfiguration coreAccountConfiguration, IStrategiesConfigurationSources strategiesConfigurationSources, BrandingConfiguration brandingConfiguration, PresentationConfiguration presentationConfiguration, AccessControlConfiguration accessControlConfiguration, AccountConfiguration accountConfiguration, ConfigurationStack configurationStack)
    {
        // The session provider receives only the presentation, branding, account, access control
        // and core account settings plus the client parameters; network, strategy and stack
        // configuration bypass it.
        var transferSessionsProvider = new TransferSessionsProvider(presentationConfiguration, brandingConfiguration, accountConfiguration, accessControlConfiguration, coreAccountConfiguration, parameters);
        // The caller sees the result only through ILocalCoreApi9, although a RemoteCoreApi is
        // built here; the factory is handed on as the last argument.
        return new RemoteCoreApi(parameters, transferSessionsProvider, networkConfiguration, coreAccountConfiguration, strategiesConfigurationSources, brandingConfiguration, presentationConfiguration, accessControlConfiguration, accountConfiguration, configurationStack, oneFactory);
    }
}
