using GalrozaOne.IO.Process;
using GalrozaOne.Diagnostic;
using GalrozaOne.Diagnostic.Arguments;
using GalrozaOne.IO.FS9;
using JetBrains.Annotations;
using GalrozaOne.Log;
using GalrozaOne.SystemService;
using GalrozaOne.Utility;
using System.Runtime.CompilerServices;
using Mono.Unix.Native;
using GalrozaOne.Security;

namespace GalrozaOne.Linux.SystemService;

[UsedImplicitly]
public partial class LinuxServiceController : IServiceController
{
    /// <summary>
    /// Built lazily on first use; not synchronized, so concurrent first calls may each build a
    /// backend.
    /// </summary>
    private IServiceBackend backend;
    private IServiceBackend Backend => this.backend ?? (this.backend = CreateBackend());

    private Type ResourcesType => this.Backend.GetServiceType();

    /// <summary>
    /// Can control service ? ("systemctl" is present on system)
    /// </summary>
    public bool CanControl => this.Backend.QueryCanControl();

    /// <summary>
    /// Whether service restarts on error
    /// </summary>
    public bool CanRestartOnError => this.Backend.QueryCanRestartOnError();

    /// <summary>
    /// Install service
    /// </summary>
    /// <param name="serviceName">Name of the service</param>
    /// <param name="servicePath">Path to the executable file (relative or absolute)</param>
    /// <param name="serviceArguments">Arguments to be passed to the executable file</param>
    /// <param name="serviceDisplayName"></param>
    /// <param name="serviceDescription"></param>
    /// <param name="restartOnError">Restart service automatically on errors</param>
    /// <param name="dependencies">Names of required services</param>
    /// <returns></returns>
    public virtual bool Install(string serviceName, string servicePath, string serviceArguments, string serviceDisplayName, string serviceDescription, bool restartOnError, params string[] dependencies)
    {
        // Dependencies go to the scripts as one space-separated string; an empty array gives an
        // empty string.
        var deps = string.Join(" ", dependencies);
        // The delegate is created once and kept in a static field shared by all controllers.
        var install = DelegateCache.InstallDelegate ??= new Func<string, int>(DelegateCache.Instance.InstallWithSetup);
        // Service names are lowercased before reaching the scripts; success means exit code 0.
        return WithResources(install, serviceName.ToLower(), servicePath, serviceArguments, serviceDescription, deps) == 0;
    }

    /// <summary>
    /// Uninstall the Deamon.
    /// This method should be called with elevated privileges
    /// </summary>
    /// <param name="serviceName"></param>
    /// <returns></returns>
    public virtual bool Uninstall(string serviceName)
    {
        var uninstall = DelegateCache.UninstallDelegate ??= new Func<string, int>(DelegateCache.Instance.UninstallWithSetup);
        // Uninstall passes empty strings for every placeholder except the name.
        return WithResources(uninstall, serviceName.ToLower(), "", "", "", "") == 0;
    }

    /// <summary>
    /// Starts the service
    /// </summary>
    /// <returns>When service starts; otherwise, <c>false</c>.</returns>
    public bool Start(string serviceName, bool waitUntilRunning = false) => RunService(serviceName, "start");

    /// <summary>
    /// Starts, stops, and starts the service, restarts it.
    /// </summary>
    /// <returns>When service starts; otherwise, <c>false</c>.</returns>
    public bool Restart(string serviceName, bool waitUntilRunning = false) => RunService(serviceName, "restart");

    /// <summary>
    /// Restarts the service within itself
    /// </summary>
    /// <returns></returns>
    public bool RestartSelf()
    {
        // The third element asks for root, but this call does not use it and starts the command
        // detached.
        var (path, args, withRoot) = this.Backend.PrepareServiceCommand(ServiceRunner.Instance.ServiceName, "restart");
        var commandLineArguments = (CommandLineArguments)args;
        // Detached so the restart can stop the current process without killing the command.
        ProcessProvider.Instance.RunDetached(path, commandLineArguments);
        return true;
    }

    /// <summary>
    /// Stops the service.
    /// </summary>
    /// <returns>When service stopped; otherwise, <c>false</c>.</returns>
    public bool Stop(string serviceName) => RunService(serviceName, "stop");

    /// <summary>
    /// Picks the backend of the init system that PID 1 names.
    /// </summary>
    /// <returns></returns>
    private static IServiceBackend CreateBackend()
    {
        string init = null;
        try
        {
            // Reads the name of PID 1 to identify the init system; any read failure leaves null.
            init = File.ReadAllText("/proc/1/comm");
        }
        catch
        {
        }

        init = init?.Trim();
        Log9.WriteDebug($"Service controller is “{init}”");
        // Only an exact "systemd" (after trimming the newline) selects systemd; anything else,
        // including null, falls back.
        return init switch
        {
            "systemd" => new SystemdCommandProvider(),
            _ => new InitScriptProvider(),
        };
    }

    private bool RunService(string serviceName, string action)
    {
        var (path, args, withRoot) = this.Backend.PrepareServiceCommand(serviceName, action);
        var commandLineArguments = CommandLineArguments.FromArguments(args);
        // Waits for the command's exit code; any output on standard error is treated as failure, not only a nonzero
        // exit code.
        var processRunOptions = ProcessRunOptions.WaitForExit | ProcessRunOptions.ThrowOnStandardError;
        if (withRoot)
            processRunOptions |= ProcessRunOptions.WithRoot;
        return ProcessUtility.Run(path, commandLineArguments, null, processRunOptions).exitCode == 0;
    }

    /// <summary>
    /// Extracts the resource.
    /// </summary>
    /// <param name="name">The name of the file to extract.</param>
    /// <param name="dir">The directory to extract to.</param>
    /// <param name="appName">Name of the application.</param>
    /// <param name="appPath">The application path.</param>
    /// <param name="appArguments">The application arguments.</param>
    /// <param name="appDesc">Description of the application.</param>
    /// <param name="dependencies">The dependencies.</param>
    /// <returns></returns>
    protected string ExtractResource(string name, string dir, string appName, string appPath, string appArguments, string appDesc, string dependencies)
    {
        var path = Path.Combine(dir, name);
        // Returns null when the resource is absent; callers then get a null path.
        using var r = ResourcesType.OpenSiblingResource(name);
        if (r is null)
        {
            return null;
        }

        using var sr = new StreamReader(r);
        // Placeholders are replaced literally with no shell quoting, so values containing quotes
        // or spaces reach the script as they are.
        var s = sr.ReadToEnd().Replace("{DOTNET}", Runtime.DotNetPath).Replace("{APPNAME}", appName).Replace("{APPPATH}", appPath).Replace("{APPARGS}", appArguments).Replace("{APPDESC}", appDesc).Replace("{DEPENDENCIES}", dependencies);
        File.WriteAllText(path, s);
        return path;
    }

    /// <summary>
    /// Does the specified action with resources extracted to a temporary folder (removed afterwards)
    /// </summary>
    /// <typeparam name="TResult">The type of the result.</typeparam>
    /// <param name="func">The function to call.</param>
    /// <param name="appName">Name of the application.</param>
    /// <param name="appPath">The application path.</param>
    /// <param name="appArgs">The application arguments.</param>
    /// <param name="appDesc">The application description.</param>
    /// <param name="dependencies">The dependencies.</param>
    /// <returns></returns>
    protected TResult WithResources<TResult>(Func<string, TResult> func, string appName, string appPath, string appArgs, string appDesc, string dependencies)
    {
        // Without a resource type nothing is extracted and the default result (0 for int) is
        // returned.
        if (null == ResourcesType)
        {
            return default;
        }

        var temp = "/tmp";
        var prefix = ".x";
        // Random suffix below 1,000,000,000, giving names like "/tmp/.x123456789".
        int NextRandomFile() => RandomGenerator.GenerateInt(1000000000);

        var dir = Path.Combine(temp, prefix + NextRandomFile());
        // Fails if the directory already exists; created owner-only (0700).
        if (Syscall.mkdir(dir, FilePermissions.S_IRWXU) != 0)
            throw new IOException($"Cannot create directory “{dir}”");
        try
        {
            var setupPath = ExtractResource("setup.sh", dir, appName, appPath, appArgs, appDesc, dependencies);
            // Only setup.sh is made executable, owner-only (0700); the other files are read by it.
            Syscall.chmod(setupPath, FilePermissions.S_IRUSR | FilePermissions.S_IWUSR | FilePermissions.S_IXUSR);
            ExtractResource("script.sh", dir, appName, appPath, appArgs, appDesc, dependencies);
            ExtractResource("service", dir, appName, appPath, appArgs, appDesc, dependencies);
            return func.Invoke(setupPath);
        }
        finally
        {
            // The directory and extracted scripts are always removed, even when the action throws.
            Directory.Delete(dir, true);
        }
    }

    [Serializable]
    private sealed partial class DelegateCache
    {
        /// <summary>
        /// Shared across instances; assigned on first install or uninstall.
        /// </summary>
        public static Func<string, int> InstallDelegate;
        public static Func<string, int> UninstallDelegate;
        public static readonly DelegateCache Instance = new DelegateCache();
    }
}
