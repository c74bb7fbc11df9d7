/*
 * Binds seven service interfaces, covering proxies, MIME types, processes, services, firewall and
 * scheduled tasks, to Linux-side implementations on the abstract factory that the caller passes
 * in.
 */
using GalrozaOne.Diagnostic;
using GalrozaOne.Information;
using GalrozaOne.Linux.Information;
using GalrozaOne.MetaAssembly;
using GalrozaOne.Security;
using GalrozaOne.Linux.Diagnostic;
using GalrozaOne.Linux.Security;
using GalrozaOne.Linux.Net.Http;
using GalrozaOne.Linux.SystemService;
using GalrozaOne.Linux.Scheduler;
using GalrozaOne.Unix;
using GalrozaOne.Unix.Scheduler;
using GalrozaOne.Unix.SystemService;
using GalrozaOne.Net.Http;
using GalrozaOne.Net.Proxy;
using GalrozaOne.SystemService;

namespace GalrozaOne.Linux
{
    /// <summary>
    /// Pre-configured factory
    /// </summary>
    public static class LinuxFactory
    {
        /// <summary>
        /// Registers reactor implementations.
        /// </summary>
        /// <param name="abstractFactory">The abstract factory.</param>
        public static void Register(IAbstractFactory abstractFactory)
        {
            abstractFactory.RegisterDefaultImplementation<ISystemProxyProvider, EnvironmentProxyProvider>();
            abstractFactory.RegisterDefaultImplementation<IMimeTypeProvider, LinuxMimeTypeProvider>();
            // Process information and process control are registered as two separate interfaces,
            // each with its own Linux class.
            abstractFactory.RegisterDefaultImplementation<IProcessInformationProvider, LinuxProcessInfoProvider>();
            abstractFactory.RegisterDefaultImplementation<IProcessProvider, LinuxProcessProvider>();
            abstractFactory.RegisterDefaultImplementation<IServiceController, LinuxServiceController>();
            // The firewall interface gets a provider whose Allow and Disallow do nothing and
            // return true, so every rule request reports success without changing anything.
            abstractFactory.RegisterDefaultImplementation<IFirewallProvider, NoFirewallProvider>();
            // Unlike the six lines above, the scheduled-task provider is registered through
            // RegisterImplementation rather than RegisterDefaultImplementation.
            abstractFactory.RegisterImplementation<ILocalScheduledTaskProvider, LinuxCrondirScheduledTaskProvider>();
        }
    }
}
