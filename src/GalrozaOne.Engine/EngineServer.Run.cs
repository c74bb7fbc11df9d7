using GalrozaOne.Backup;
using GalrozaOne.Log;
using GalrozaOne.MetaAssembly.One;
using GalrozaOne.SystemService;
using GalrozaOne.Threading;
using GalrozaOne.Utility;
using System.Threading;

internal sealed partial class EngineServer
{
    /// <summary>
    /// Runs the service until the stop handle is signalled: the agent is started and watched, the local HTTP server
    /// forwards to it, the backup schedule and the remote relay are followed, each on its own fiber.
    /// </summary>
    /// <param name="stop">The service stop handle.</param>
    /// <param name="httpServer">The local HTTP server.</param>
    public void Run(WaitHandle stop, AutoHttpServer httpServer)
    {
        AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
        WriteTitle();
        RestartIfRuntimeUnsupported();
        using var log = new BufferedLogWriter(false);
        Log9.Register(log);
        var serviceRunner = ServiceRunner.Instance;
        EventHandler<ServiceStopEventArgs> onServiceStop = (_, e) => WriteServiceStop(log, e.Reason);
        serviceRunner.ServiceStop += onServiceStop;
        using var handler = oneFactory.Create(() => new BackupRequestHandler(log, null));
        logBuffer?.SetAgentProvider(() => handler.IsAgentAlive() ? handler.GetAgentApi() : null);
        var startState = new AgentStartState();
        // each time the agent (re)starts, its client information gives the log writer and the status page
        handler.AddChangedHandler((_, _) => Fiber.Start("EngineServer.AgentLoaded", () => LoadClientInformation(handler, log, startState)));
        httpServer.RegisterHandler(handler);
        var scheduler = Fiber.Start("EngineServer.BackupScheduler", WatchBackupScheduler, handler);
        var remote = Fiber.Start("EngineServer.Remote", () => ServeRemote(handler, stop));
        var watch = Fiber.Start("EngineServer.Watch", () => WatchAgent(handler, log, startState, stop));
        try
        {
            stop.WaitOne();
        }
        finally
        {
            serviceRunner.ServiceStop -= onServiceStop;
            WriteServiceStop(log, ServiceStopReason.Stop);
            watch.Interrupt();
            scheduler.Interrupt();
            remote.Interrupt();
            if (handler.IsAgentAlive())
                SafeSend(GetAgentApi(handler), a => { a.Exit(); return true; }, false);
            AppDomain.CurrentDomain.UnhandledException -= OnUnhandledException;
        }
    }

    /// <summary>
    /// Keeps the agent running (a call to a stopped agent starts it again), sends the keepalive and refreshes the
    /// client information, until the service stops.
    /// </summary>
    private void WatchAgent(BackupRequestHandler handler, BufferedLogWriter log, AgentStartState startState, WaitHandle stop)
    {
        try
        {
            do
            {
                LogKeepalive(handler, log);
                LoadClientInformation(handler, log, startState);
            }
            while (!stop.WaitOne(MinimumAgentUpdateTime));
        }
        catch (ThreadInterruptedException)
        {
        }
    }

    /// <summary>
    /// Reads the client information from the agent, and sets the log writer from it.
    /// </summary>
    private void LoadClientInformation(BackupRequestHandler handler, BufferedLogWriter log, AgentStartState startState)
    {
        var clientInformation = SafeSend(GetAgentApi(handler), a => a.GetPrilanixClientInformation(), null);
        if (clientInformation == null)
            return;
        logBuffer?.SetClientInformation(clientInformation);
        SetWriter(clientInformation, log, startState);
    }

    /// <summary>
    /// Follows the reverse proxy information of the agent, serving the remote relay it names, until the service stops.
    /// </summary>
    private static void ServeRemote(BackupRequestHandler handler, WaitHandle stop)
    {
        try
        {
            while (!stop.WaitOne(0))
            {
                var reverseProxyInformation = handler.IsAgentAlive() ? SafeSend(GetAgentApi(handler), a => a.GetReverseProxy(), null) : null;
                if (reverseProxyInformation?.Host != null && reverseProxyInformation.Namespace == "/s9/remote")
                    ServeRemote(handler, reverseProxyInformation);
                else
                    stop.WaitOne(1.Minutes());
            }
        }
        catch (ThreadInterruptedException)
        {
        }
    }

    /// <summary>
    /// Waits for each backup schedule of the agent and has the agent check it when it is reached.
    /// </summary>
    /// <param name="handler">The backup request handler.</param>
    /// <param name="tries">How many times the agent is asked to check a reached schedule.</param>
    /// <param name="progress">The progress, moved on each step.</param>
    private static void ScheduleBackups(BackupRequestHandler handler, int tries, SchedulerProgress progress)
    {
        var lastBackupTime = GalrozaOne.Time.Now.LocalDateTime;
        while (true)
        {
            DateTime? reached = null;
            foreach (var time in EnumerateNextBackupTimes(handler, lastBackupTime))
            {
                Interlocked.Increment(ref progress.Heartbeat);
                if (SleepUntil(time, null))
                {
                    reached = time;
                    break;
                }
            }
            Interlocked.Increment(ref progress.Heartbeat);
            if (reached == null)
                continue;
            WriteTrace($"Backup schedule {reached} reached");
            for (var @try = 0; @try < tries; @try++)
                if (SafeSend(GetAgentApi(handler), a => { a.CheckBackupSchedule(reached.Value, true); return true; }, false))
                    break;
            lastBackupTime = reached.Value;
        }
    }

    /// <summary>
    /// Gets the next backup time from the agent; while the agent is down, it is loaded only when forced.
    /// </summary>
    private static DateTime? GetNextBackupTime(BackupRequestHandler handler, bool forceLoadAgent, DateTime lastBackupTime)
    {
        if (!forceLoadAgent && !handler.IsAgentAlive())
            return null;
        return SafeSend(GetAgentApi(handler), a => a.GetNextBackupSchedule(lastBackupTime), null);
    }
}
