using System;
using System.Threading;
using GalrozaOne.Information.Platform;

namespace GalrozaOne.SystemService;

/// <summary>
///     Provides a service runner
/// </summary>
[PlatformImplementation]
public interface IServiceRunner
{
    /// <summary>
    ///     Occurs when the service needs to stop
    /// </summary>
    event EventHandler<ServiceStopEventArgs> ServiceStop;

    /// <summary>
    ///     Gets current service name (may be <code>null</code>).
    /// </summary>
    /// <value>The name of the service.</value>
    string? ServiceName { get; }

    /// <summary>
    ///     Gets a value indicating whether this instance is service.
    /// </summary>
    /// <value><c>true</c> if this instance is service; otherwise, <c>false</c>.</value>
    bool IsService { get; }

    /// <summary>
    ///     Runs the specified main.
    /// </summary>
    /// <param name="run">The function to run. Call <see cref="WaitHandle.Close" /> to stop.</param>
    void Run(Action<WaitHandle> run);
}

/// <summary>
///     Service stop reason
/// </summary>
public enum ServiceStopReason
{
    /// <summary>
    /// Unknown
    /// </summary>
    Unknown,
    /// <summary>
    /// Machine is going to hibernate
    /// </summary>
    SystemHibernate,
    /// <summary>
    /// Machine is shutting down
    /// </summary>
    SystemShutdown,
    /// <summary>
    /// The service was asked to stop
    /// </summary>
    Stop,
    /// <summary>
    /// The service is still running
    /// </summary>
    NotStoppedYet
}
