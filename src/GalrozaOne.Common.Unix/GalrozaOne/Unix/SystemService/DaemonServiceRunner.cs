using System.Runtime.InteropServices;
using GalrozaOne.Events;
using GalrozaOne.SystemService;

namespace GalrozaOne.Unix.SystemService;

/// <summary>
/// Service runner for a Unix daemon: the init system (systemd unit or init script) starts the
/// program with the service name in its environment and stops it with SIGTERM.
/// </summary>
/// <seealso cref="IServiceRunner" />
public abstract class DaemonServiceRunner : IServiceRunner
{
    /// <summary>
    /// Environment variable that the installed service definition sets to the service name.
    /// </summary>
    public const string ServiceNameVariable = "GALROZAONE_SERVICE_NAME";

    private readonly ManualResetEvent _signal = new(false);
    private PosixSignalRegistration? _posixSignalRegistration;

    /// <summary>
    /// Occurs when the service is asked to stop.
    /// </summary>
    public event EventHandler<ServiceStopEventArgs>? ServiceStop;

    /// <summary>
    /// Gets the name of the service.
    /// </summary>
    public abstract string? ServiceName { get; }

    /// <summary>
    /// Gets the service name given by the service definition, or null when not started as a service.
    /// </summary>
    protected static string? EnvironmentServiceName => Environment.GetEnvironmentVariable(ServiceNameVariable) is { Length: > 0 } name ? name : null;

    /// <summary>
    /// Gets a value indicating whether this process was started by the init system.
    /// </summary>
    public bool IsService => EnvironmentServiceName != null;

    /// <summary>
    /// Runs the service body; SIGTERM (and SIGINT) release the wait handle it receives.
    /// </summary>
    public void Run(Action<WaitHandle> run)
    {
        _posixSignalRegistration ??= PosixSignalRegistration.Create(PosixSignal.SIGTERM, OnPosixSignal);
        using var interrupt = PosixSignalRegistration.Create(PosixSignal.SIGINT, OnPosixSignal);
        run(_signal);
    }

    private void OnPosixSignal(PosixSignalContext context)
    {
        ServiceStop.Raise(this, new ServiceStopEventArgs());
        _signal.Set();
        // the process ends when the service body returns, not at once
        context.Cancel = true;
    }
}
