/*
 * Binds seven platform-service interfaces to macOS classes on the supplied abstract factory: MIME
 * types, process information, processes, services, system details, firewall and scheduled tasks.
 * Six pairs go through RegisterDefaultImplementation, and the scheduled-task pair goes through
 * RegisterImplementation.
 */
using GalrozaOne.Diagnostic;
using GalrozaOne.Information;
using GalrozaOne.MacOs.IO;
using GalrozaOne.MacOs.Scheduler;
using GalrozaOne.MacOs.Security;
using GalrozaOne.MacOs.SystemService;
using GalrozaOne.MetaAssembly;
using GalrozaOne.Net.Http;
using GalrozaOne.Security;
using GalrozaOne.SystemService;
using GalrozaOne.Unix.Scheduler;

namespace GalrozaOne.MacOs;

/// <summary>
/// MacOs Factory
/// </summary>
public static class MacOsFactory
{
    /// <summary>
    /// Registers the specified abstract factory.
    /// </summary>
    /// <param name="abstractFactory">The abstract factory.</param>
    public static void Register(IAbstractFactory abstractFactory)
    {
        abstractFactory.RegisterDefaultImplementation<IMimeTypeProvider, UtiMimeTypeProvider>();
        abstractFactory.RegisterDefaultImplementation<IProcessInformationProvider, ProcessInformationStub>();
        abstractFactory.RegisterDefaultImplementation<IProcessProvider, MacProcessProvider>();
        abstractFactory.RegisterDefaultImplementation<IServiceController, LaunchctlServiceController>();
        abstractFactory.RegisterDefaultImplementation<ISystemProvider, MacSystemProvider>();
        abstractFactory.RegisterDefaultImplementation<IFirewallProvider, NoFirewallProvider>();
        // Unlike the six calls above, this one uses RegisterImplementation, so the scheduled-task
        // provider is the only mapping not registered as a default implementation.
        abstractFactory.RegisterImplementation<ILocalScheduledTaskProvider, LaunchctlScheduledTaskProvider>();
    }
}
