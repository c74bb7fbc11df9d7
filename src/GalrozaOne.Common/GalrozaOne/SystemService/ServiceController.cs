using System.Collections.Generic;
using System.Reflection;
using GalrozaOne.Diagnostic.Invocation;
using GalrozaOne.Information.Platform;

namespace GalrozaOne.SystemService
{
    /// <summary>
    /// Service controller
    /// </summary>
    [PlatformImplementation]
    public interface IServiceController
    {
        /// <summary>
        /// Gets a value indicating whether this instance can control anything.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance can control anything; otherwise, <c>false</c>.
        /// </value>
        bool CanControl { get; }
        /// <summary>
        /// Gets a value indicating whether this instance can restart the service on error.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance can restart the service on error; otherwise, <c>false</c>.
        /// </value>
        bool CanRestartOnError { get; }

        /// <summary>
        /// Default body returns null, so callers must handle a null list from implementations that
        /// do not override it.
        /// </summary>
        public IEnumerable<string> GetServices() { return null; }
        /// <summary>
        /// Installs the specified service
        /// </summary>
        /// <param name="serviceName">the name of the Windows Service</param>
        /// <param name="servicePath">path of the executable</param>
        /// <param name="serviceArguments">arguments</param>
        /// <param name="serviceDisplayName">display name of the service (visible in the management console)</param>
        /// <param name="serviceDescription">service description</param>
        /// <param name="restartOnError">if set to <c>true</c>, service restarts itself or by administrative tool in case of an error</param>
        /// <param name="dependencies">dependencies</param>
        /// <returns>
        ///   <c>true</c> if service is successfully installed; otherwise <c>false</c>
        /// </returns>
        bool Install(string serviceName, string servicePath, string serviceArguments, string serviceDisplayName, string serviceDescription, bool restartOnError, params string[] dependencies);
        /// <summary>
        /// Uninstalls the specified service name.
        /// </summary>
        /// <param name="serviceName">Name of the service.</param>
        /// <returns>
        ///   <c>true</c> if service is uninstalled; otherwise <c>false</c>
        /// </returns>
        bool Uninstall(string serviceName);
        /// <summary>
        /// Stops the specified service.
        /// </summary>
        /// <param name="serviceName">Name of the service.</param>
        /// <returns>
        ///   <c>true</c> if service is stopping; otherwise <c>false</c>
        /// </returns>
        bool Stop(string serviceName);
        /// <summary>
        /// Starts the specified service.
        /// </summary>
        /// <param name="serviceName">Name of the service.</param>
        /// <param name="waitUntilRunning">if set to <c>true</c>, wait until service is running.</param>
        /// <returns>
        ///   <c>true</c> if service is starting; otherwise <c>false</c>
        /// </returns>
        bool Start(string serviceName, bool waitUntilRunning = false);
        /// <summary>
        /// Restarts the specified service.
        /// </summary>
        /// <param name="serviceName">Name of the service.</param>
        /// <param name="waitUntilRunning">if set to <c>true</c>, wait until service is running.</param>
        /// <returns>
        ///   <c>true</c> if service is restarting; otherwise <c>false</c>
        /// </returns>
        bool Restart(string serviceName, bool waitUntilRunning = false);
        /// <summary>
        /// Restarts self (with an external service).
        /// </summary>
        /// <returns></returns>
        bool RestartSelf();
    }

    /// <summary>
    /// Convenience overloads for installing services from an assembly.
    /// </summary>
    public static class ServiceControllerExtensions
    {
        /// <summary>
        /// Builds the process path and argument line needed to run the assembly under .NET, then
        /// delegates to the interface's Install.
        /// </summary>
        public static bool Install(this IServiceController serviceController, string serviceName, Assembly assembly, string parameters, string serviceDisplayName, string serviceDescription, bool restartOnError, params string[] dependencies)
        {
            // Uses the assembly's file location, so the service points at the file where the
            // assembly was loaded from.
            var dotNetProcessInvocation = DotNetProcessInvocation.Create(assembly.Location, parameters);
            return serviceController.Install(serviceName, dotNetProcessInvocation.ProcessPath
                , dotNetProcessInvocation.ProcessArgumentsLine
                , serviceDisplayName, serviceDescription, restartOnError, dependencies);
        }
    }
}
