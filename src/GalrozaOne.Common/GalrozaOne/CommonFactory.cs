using System;
using System.Linq;
using GalrozaOne.Cache;
using GalrozaOne.Information;
using GalrozaOne.Information.Platform;
using GalrozaOne.Memory;
using GalrozaOne.MetaAssembly;
using GalrozaOne.Net;
using GalrozaOne.Net.Probe.Network;
using GalrozaOne.Net.Proxy;
using GalrozaOne.Net.Utility;
using GalrozaOne.Security;

namespace GalrozaOne
{
    /// <summary>
    /// Common factory functions.
    /// </summary>
    public static class CommonFactory
    {
        /// <summary>
        /// Registers its implementations.
        /// </summary>
        /// <param name="abstractFactory">The abstract factory.</param>
        public static void Register(IAbstractFactory abstractFactory)
        {
            // factory defaults
            abstractFactory.RegisterDefaultImplementation<IMemoryAuditProvider, MemoryAuditProvider>();
            // Each default registration below maps an interface to a concrete type; CookieParser
            // is mapped to itself.
            abstractFactory.RegisterDefaultImplementation<IProductInformationProvider, ProductInformationProvider>();
            abstractFactory.RegisterDefaultImplementation<INetworkProbeProvider, NetworkProbeProvider>();
            abstractFactory.RegisterDefaultImplementation<IRandomGenerator, RandomGenerator>();
            abstractFactory.RegisterDefaultImplementation<CookieParser, CookieParser>();
            abstractFactory.RegisterDefaultImplementation<IAsyncJobProvider, AsyncJobProvider>();

            // Both proxy providers are added with RegisterImplementation rather than as a default,
            // so HTTP and SOCKS4 providers are each registered for the same interface.
            abstractFactory.RegisterImplementation<IProxyConnectionProvider, HttpProxyConnectionProvider>();
            abstractFactory.RegisterImplementation<IProxyConnectionProvider, Socks4ProxyConnectionProvider>();
            // Platform assemblies are registered in reverse of the order GetCommonAssemblies
            // returns them.
            foreach (var platformAssembly in PlatformProvider.GetCommonAssemblies().Reverse())
                abstractFactory.Register(platformAssembly);
        }

        /// <summary>
        /// Sets up the default ports of common URI schemes.
        /// Call this method once only.
        /// </summary>
        public static void Setup()
        {
            // Registers ports for schemes used by the proxy, time and mail code; the summary asks
            // that this runs once only.
            UriUtility.RegisterDefaultPort("socks", 1080);
            UriUtility.RegisterDefaultPort("ntp", 123);
            UriUtility.RegisterDefaultPort("smtp", 25);
            // Both "smtpes" and "smtps" map to 587, while "ssmtps" uses 465.
            UriUtility.RegisterDefaultPort("smtpes", 587);
            UriUtility.RegisterDefaultPort("smtps", 587);
            UriUtility.RegisterDefaultPort("ssmtps", 465);
        }
    }
}
