using GalrozaOne.Agent;
using GalrozaOne.Azure;
using GalrozaOne.Backup.Api;
using JetBrains.Annotations;
using GalrozaOne.MetaAssembly;
using GalrozaOne.Proxmox;

namespace GalrozaOne.Backup
{
    /// <summary>
    /// Static class for initializing the agent factory
    /// </summary>
    public static class BackupFactory
    {
        /// <summary>
        /// Registers all implementations.
        /// </summary>
        /// <param name="abstractFactory">The abstract factory.</param>
        [UsedImplicitly]
        public static void Register(IAbstractFactory abstractFactory)
        {
            // Each type is registered as its own default implementation, so resolving it yields
            // that concrete class.
            abstractFactory.RegisterDefaultImplementation<BackupRequestHandler, BackupRequestHandler>();
            abstractFactory.RegisterDefaultImplementation<AgentApi, AgentApi>();

            // this is to avoid stripping of the whole assembly
            _ = typeof(AzureAssembly);
            _ = typeof(ProxmoxAssembly);
        }

    }
}
