using GalrozaOne.CommandLine;
using GalrozaOne.Diagnostic;
using GalrozaOne.Events;
using GalrozaOne.Information.Platform;
using GalrozaOne.Log;
using GalrozaOne.SystemService;
using GalrozaOne.Threading;
using GalrozaOne.Utility;
using JetBrains.Annotations;
using System.Reflection;
using System.Runtime.InteropServices;

namespace GalrozaOne.MacOs.SystemService;

/// <summary>
/// Service runner class
/// </summary>
/// <seealso cref="IServiceRunner" />
[UsedImplicitly]
public class MacOsServiceRunner : IServiceRunner
{
    /// <summary>
    /// Occurs when the service is asked to stop.
    /// </summary>
    public event EventHandler<ServiceStopEventArgs>? ServiceStop;

    /// <summary>
    /// Gets the name of the service.
    /// </summary>
    /// <value>
    /// The name of the service.
    /// </value>
    public string? ServiceName => _serviceName ??= LoadServiceName();

    /// <summary>
    /// Gets a value indicating whether this instance is a service.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is a service; otherwise, <c>false</c>.
    /// </value>
    public bool IsService => _isService;

    /// <summary>
    /// Set once a stop is requested, and released to the wait action given to Run.
    /// </summary>
    private readonly ManualResetEvent _signal = new(false);

    /// <summary>
    /// This command-line parameter is internal, used when
    /// <c>sudo</c> is used in Mono to start services, because <c>exit()</c>
    /// (which is documented to kill all child threads and thus watchers) doesn't terminate watchers.
    /// </summary>
    private static readonly IntParameter ParentProcessIdParameter = new("parent-pid", "Parent PID (process id)", ArgumentsParser.Fallback);
    private string? _serviceName;
    private readonly bool _isService;
    private readonly PosixSignalRegistration? _posixSignalRegistration;

    /// <summary>
    /// Initializes a new instance of the <see cref="MacOsServiceRunner" /> class.
    /// </summary>
    public MacOsServiceRunner()
    {
        // The parent-pid argument must be registered before parsing, or its value would stay null.
        ArgumentsParser.Fallback.Add(ParentProcessIdParameter);
        ArgumentsParser.Fallback.Parse();
        var parentPid = ParentProcessIdParameter.Value;
        // A parent PID is only supplied when running as a service, so the watcher and SIGTERM
        // handler exist only then.
        if (parentPid != null)
        {
            _isService = true;
            Fiber.Start(nameof(WatchParent), WatchParent, parentPid.Value);
            _posixSignalRegistration = PosixSignalRegistration.Create(PosixSignal.SIGTERM, OnPosixSignal);
        }
    }

    /// <summary>
    /// Subscribers are notified before the wait handle is released, so they can react before Run
    /// returns.
    /// </summary>
    private void Stop()
    {
        ServiceStop.Raise(this, new ServiceStopEventArgs(ServiceStopReason.Stop));
        _signal.Set();
    }

    void IServiceRunner.Run(Action<WaitHandle> waitAction)
    {
        waitAction(_signal);
    }


    private static bool IsParentProcessGone(int pid)
    {
        var processProvider = PlatformProvider.GetImplementation<IProcessProvider>();
        return !processProvider.Exists(pid);
    }

    /// <summary>
    /// Polls every ten seconds; it ends when the parent is gone or when the signal is set by
    /// another stop path.
    /// </summary>
    private void WatchParent(int pid)
    {
        var waitInterval = UnitsUtility.s(10);
        while (true)
        {
            try
            {
                if (IsParentProcessGone(pid))
                {
                    Log9.WriteDebug("Parent process has exited");
                    Stop();
                    break;
                }
            }
            catch
            {
            }

            try
            {
                if (_signal.WaitOne(waitInterval))
                    break;
            }
            catch
            {
                break;
            }
        }
    }

    /// <summary>
    /// Reads a ".serviceName" file beside the entry assembly, for example "app.serviceName" next to
    /// "app.dll", and returns null if there is none.
    /// </summary>
    private static string? LoadServiceName()
    {
        // take executable location
        var filePath = Assembly.GetEntryAssembly()!.Location;
        // this is how we obtain Service Name, that has been deployed along with the
        // executable start this way:
        // Deploy file Exe/ProcessName.exe as Exe/ProcessName.serviceName
        // which can be simply obtained by:
        var serviceNameFilePath = Path.Combine(Path.GetDirectoryName(filePath)!, Path.GetFileNameWithoutExtension(filePath) + ".serviceName");
        if (!File.Exists(serviceNameFilePath))
            return null;
        // we just want the service name, not the service version
        return File.ReadAllText(serviceNameFilePath).Trim().SplitHalf('/').Item1;
    }

    private void OnPosixSignal(PosixSignalContext context)
    {
        Stop();
        // Cancelling stops the runtime's default SIGTERM termination, so shutdown goes through the
        // ServiceStop handlers.
        context.Cancel = true;
    }
}
