using GalrozaOne.Backup;
using GalrozaOne.Core;
using GalrozaOne.Core.Http;
using GalrozaOne.Core.Log;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Dimensional;
using GalrozaOne.Drawing;
using GalrozaOne.Exceptions;
using GalrozaOne.Http;
using GalrozaOne.Http.Exceptions;
using GalrozaOne.Information;
using GalrozaOne.Information.Platform;
using GalrozaOne.Log;
using GalrozaOne.Log.Descriptors;
using GalrozaOne.Log.Parameters;
using GalrozaOne.MetaAssembly.One;
using GalrozaOne.Net.Name;
using GalrozaOne.Net.Probe.Network;
using GalrozaOne.Net.Proxy;
using GalrozaOne.Reflection;
using GalrozaOne.Security;
using GalrozaOne.Security.Credentials.Universal;
using GalrozaOne.Serialization;
using GalrozaOne.Server;
using GalrozaOne.Server.Client.Http;
using GalrozaOne.Server.Client.Unified;
using GalrozaOne.SystemService;
using GalrozaOne.Threading;
using GalrozaOne.Utility;
using GalrozaOne.Values;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Authentication;
using System.Threading;
using HttpClient = GalrozaOne.Http.HttpClient;

/// <summary>
/// Main service that is executed when service runs
/// </summary>
internal sealed partial class EngineServer
{
    /// <summary>
    /// One factory
    /// </summary>
    private readonly IOneFactory oneFactory;
    /// <summary>
    /// Product information provider
    /// </summary>
    private readonly IProductInformationProvider productInformationProvider;
    /// <summary>
    /// The network probe provider
    /// </summary>
    private readonly INetworkProbeProvider networkProbeProvider;
    /// <summary>
    /// The system logger
    /// </summary>
    private readonly ISystemLogger systemLogger;
    /// <summary>
    /// The process information provider
    /// </summary>
    private readonly IProcessInformationProvider processInformationProvider;
    /// <summary>
    /// The firewall service controller
    /// </summary>
    private readonly IFirewallProvider firewallProvider;
    /// <summary>
    /// The log buffer
    /// </summary>
    private LogBuffer? logBuffer;
    /// <summary>
    /// Last version we received
    /// </summary>
    private static Version? lastVersion;
    /// <summary>
    /// The stop reason
    /// </summary>
    private ServiceStopReason? stopReason;
    /// <summary>
    /// Interval after which the agent load is forced, when the agent is alive
    /// </summary>
    private static readonly TimeSpan MinimumAgentUpdateTime = 5.Minutes();
    /// <summary>
    /// Interval after which the agent load is forced otherwise, also the longest single sleep
    /// </summary>
    private static readonly TimeSpan MaximumAgentUpdateTime = 4.Hours();

    /// <summary>
    /// Initializes a new instance of the <see cref="EngineServer" /> class.
    /// </summary>
    /// <param name="logBuffer">The log buffer.</param>
    /// <param name="oneFactory">One factory</param>
    /// <param name="productInformationProvider">Product information provider</param>
    /// <param name="networkProbeProvider">The network probe provider</param>
    /// <param name="systemLogger">The system logger</param>
    /// <param name="processInformationProvider">The process information provider</param>
    /// <param name="firewallProvider">The firewall service controller</param>
    [OneFactoryInstance]
    public EngineServer(LogBuffer logBuffer, IOneFactory? oneFactory = null, IProductInformationProvider? productInformationProvider = null, INetworkProbeProvider? networkProbeProvider = null, ISystemLogger? systemLogger = null, IProcessInformationProvider? processInformationProvider = null, IFirewallProvider? firewallProvider = null)
    {
        this.logBuffer = logBuffer;
        this.oneFactory = oneFactory;
        this.productInformationProvider = productInformationProvider;
        this.networkProbeProvider = networkProbeProvider;
        this.systemLogger = systemLogger;
        this.processInformationProvider = processInformationProvider;
        this.firewallProvider = firewallProvider;
    }

    /// <summary>
    /// Writes a setup update entry when the agent version changed.
    /// </summary>
    /// <param name="prilanixClientInformation">The prilanix client information.</param>
    private static void WriteSetupUpdate(PrilanixClientInformation prilanixClientInformation)
    {
        try
        {
            var prilanixApi = PrilanixApi9Client.Create(new PrilanixApi9ClientParameters((ICredentialsSet)prilanixClientInformation.Credential, prilanixClientInformation.ServerNodes), new PrilanixClientParameters { ProxyConfiguration = ProxyProvider.GetProxyConfiguration(prilanixClientInformation.Proxy), AllowInvalidCertificate = prilanixClientInformation.AllowInvalidCertificate });
            try
            {
                // The last logged version is fetched from the server only once per process, since
                // lastVersion is static. Later calls compare against the in-memory value, so every
                // instance shares it.
                if (lastVersion == null)
                    lastVersion = prilanixApi.AsService<IDataPrilanixApi9>()?.GetLatestData(CoreEvent9.SetupUpdate, 0).SingleOrDefault()?.TryGet<VersionValue>()?.Value;
                var previousVersion = lastVersion;
                var agentVersion = prilanixClientInformation.Agent.Version;
                // An entry is written only when the agent version differs from the last known one.
                // On the first ever run the previous version is null: the entry is still written,
                // but without a PreviousVersion value.
                if (agentVersion.Value != previousVersion)
                {
                    // lastVersion is updated before the write, so a failed write is not retried
                    // for the same version.
                    lastVersion = agentVersion.Value;
                    var log9Entry = CoreEvent9.SetupUpdate.GetLog9Entry(agentVersion);
                    if (previousVersion != null)
                        log9Entry = log9Entry.WithValue(GalrozaOne.Core.ValueInstance.PreviousVersion, (VersionValue)previousVersion);
                    log9Entry.Write();
                }
            }
            finally { prilanixApi.TryDispose(); }
        }
        catch (AuthenticationException)
        {
        }
    }

    /// <summary>
    /// Writes the service stop entry, once per reason.
    /// </summary>
    /// <param name="log">The log.</param>
    /// <param name="reason">The stop reason.</param>
    private void WriteServiceStop(ILog9Writer log, ServiceStopReason reason)
    {
        // The same reason twice is ignored. Once a reason other than NotStoppedYet is recorded,
        // later reasons are ignored too, so at most one stop entry is written per real stop.
        if (stopReason == reason)
            return;
        if (stopReason.HasValue && stopReason != ServiceStopReason.NotStoppedYet)
            return;
        // The reason is recorded before the entry is written. If the write throws, the stop still
        // counts as logged and is not retried.
        stopReason = reason;
        VoidLog9EventDescriptor descriptor = reason switch
        {
            ServiceStopReason.SystemHibernate => CoreEvent9.ServiceStopComputerHibernate,
            ServiceStopReason.SystemShutdown => CoreEvent9.ServiceStopComputerShutdown,
            _ => CoreEvent9.ServiceStopService,
        };
        log.Write([descriptor.GetLog9Entry()]);
    }

    /// <summary>
    /// Sets the log writer from the client information
    /// </summary>
    /// <param name="prilanixClientInformation">The prilanix client information.</param>
    /// <param name="log">The log.</param>
    /// <param name="startState">The start state.</param>
    private static void SetWriter(PrilanixClientInformation? prilanixClientInformation, BufferedLogWriter log, AgentStartState startState)
    {
        var gray = new ColorMetaParameter(backgroundColor: RgbColor.FromRgb(64, 64, 64));
        // Without a credential, the current inner writer stays in place and no start entry is
        // logged.
        if (prilanixClientInformation?.Credential == null)
        {
            Log9.WriteWarning($"{gray}Got NO private key (keeping current writer)");
            return;
        }
        Log9.WriteDebug($"{gray}Got private key for {prilanixClientInformation.Credential.Name}");
        // The writer is rebuilt only when the credential changes; the same credential arriving again keeps it.
        if (log.HasInnerWriter() && startState.CredentialName == prilanixClientInformation.Credential.Name)
            return;
        startState.CredentialName = prilanixClientInformation.Credential.Name;
        var proxyConfiguration = ProxyProvider.GetProxyConfiguration(prilanixClientInformation.Proxy);
        var agentWriter = new PrilanixDataLog9Writer(prilanixClientInformation.Credential, prilanixClientInformation.ServerNodes, new PrilanixClientParameters { ProxyConfiguration = proxyConfiguration, AllowInvalidCertificate = prilanixClientInformation.AllowInvalidCertificate });
        log.SetInnerWriter(agentWriter);
        LogStart(prilanixClientInformation, startState);
    }

    /// <summary>
    /// Writes the log entry service start with client information, once.
    /// </summary>
    /// <param name="prilanixClientInformation">The prilanix client information.</param>
    /// <param name="startState">The start state.</param>
    private static void LogStart(PrilanixClientInformation prilanixClientInformation, AgentStartState startState)
    {
        // Locking on the shared start state keeps concurrent writer setups from logging the
        // service start twice.
        lock (startState)
        {
            if (startState.Started)
                return;
            try
            {
                var values = new Dictionary<string, AnyValue>();
                prilanixClientInformation.Agent.AddDimensionalValues(values);
                CoreEvent9.ServiceStart.GetLog9Entry().WithValues(values).Write();
                // Started is set only after the start entry is written, so a failed write is
                // retried on the next call. A failure inside WriteSetupUpdate comes after this
                // point and does not undo it.
                startState.Started = true;
                WriteSetupUpdate(prilanixClientInformation);
            }
            catch
            {
                // too bad
            }
        }
    }

    /// <summary>
    /// Logs the keepalive, when the agent is not alive.
    /// </summary>
    /// <param name="handler">The backup request handler.</param>
    /// <param name="log">The log.</param>
    private void LogKeepalive(BackupRequestHandler handler, ILog9Writer log)
    {
        // While the agent is alive no idle keepalive is sent. The idle entry carries a one-hour
        // TTL.
        if (handler.IsAgentAlive())
            return;
        LogKeepalive(CoreEvent9.ServiceKeepaliveIdle, log, 1.Hours());
    }

    /// <summary>
    /// Logs the keepalive.
    /// </summary>
    /// <param name="descriptor">The event descriptor.</param>
    /// <param name="log">The log.</param>
    /// <param name="ttl">The TTL.</param>
    [Fork(KillExisting = true)]
    private void LogKeepalive(VoidLog9EventDescriptor descriptor, ILog9Writer log, TimeSpan? ttl)
    {
        var gray = new ColorMetaParameter(backgroundColor: RgbColor.FromRgb(128, 64, 0));
        Log9.WriteDebug($"{gray}Sending keepalive");
        var entry = descriptor.GetLog9Entry();
        // Without a TTL the entry is written with no expiry.
        if (ttl != null)
            entry = entry.WithTtl(GalrozaOne.Time.Now.DateTimeOffset + ttl.Value);
        log.Write(entry.ToReadOnlySingleton());
    }

    /// <summary>
    /// Sends a request to the agent API, returning the fallback value on failure.
    /// </summary>
    /// <param name="agentApi">The agent API.</param>
    /// <param name="send">The request.</param>
    /// <param name="fallback">The value returned on failure.</param>
    /// <returns></returns>
    private static TResult SafeSend<TResult>(IAgentApi agentApi, Func<IAgentApi, TResult> send, TResult fallback)
    {
        try
        {
            // Connection failures return the fallback silently. Any other exception is logged as a
            // warning and also returns the fallback.
            return send(agentApi);
        }
        catch (ConnectionException)
        {
        }
        catch (Exception exception)
        {
            Log9.WriteWarning($"Unexpected exception on SafeSend(): {exception}");
        }
        return fallback;
    }

    /// <summary>
    /// Gets the agent API.
    /// </summary>
    /// <param name="handler">The backup request handler.</param>
    /// <returns></returns>
    private static IAgentApi GetAgentApi(BackupRequestHandler handler)
    {
        return handler.GetAgentApi();
    }

    /// <summary>
    /// Called when [unhandled exception].
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="UnhandledExceptionEventArgs" /> instance containing the event data.</param>
    private void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
        WriteException((Exception)e.ExceptionObject);
    }

    /// <summary>
    /// Writes the exception.
    /// </summary>
    /// <param name="exception">The exception.</param>
    private void WriteException(Exception exception)
    {
        // The system log is written first because Log9 may be unavailable, for instance during
        // stop.
        systemLogger.WriteError($"EngineServer - Unhandled exception: {exception.ToDisplayString()}");
        try
        {
            Log9.WriteError($"{exception}");
        }
        catch
        {
            // Log may not be open (service stop, etc.), we don't care
        }
    }

    /// <summary>
    /// Writes the title.
    /// </summary>
    private static void WriteTitle()
    {
        var processInformation = OSInformation.System;
        Log9Utility.WriteTitle("service");
        var containerType = PlatformProvider.ContainerType;
        Log9.Write($"Environment: {processInformation.DisplayName}{(containerType == ContainerType.None ? string.Empty : $" (on {containerType})")}");
    }

    /// <summary>
    /// Runs the remote server when the reverse proxy information targets it.
    /// </summary>
    /// <param name="handler">The backup request handler.</param>
    /// <param name="reverseProxyInformation">The reverse proxy information.</param>
    private static void ServeRemote(BackupRequestHandler handler, ReverseProxyInformation reverseProxyInformation)
    {
        // Only the "/s9/remote" namespace starts the remote server. Any other namespace does
        // nothing here.
        if (reverseProxyInformation.Namespace == "/s9/remote")
        {
            Log9.WriteDebug("Running remote server");
            // New services will not be used as remote
            RunRemoteServer(handler, reverseProxyInformation, 8.Hours(), reverseProxyInformation.Namespace != "remote");
        }
    }

    /// <summary>
    /// Runs the remote server.
    /// </summary>
    /// <param name="handler">The backup request handler.</param>
    /// <param name="reverseProxyInformation">The reverse proxy information.</param>
    /// <param name="maxTime">The maximum running time.</param>
    /// <param name="exceptLocal">if set to <c>true</c> [except local].</param>
    private static void RunRemoteServer(BackupRequestHandler handler, ReverseProxyInformation reverseProxyInformation, TimeSpan maxTime, bool exceptLocal)
    {
        var authenticationModule = GetAuthenticationModule(reverseProxyInformation);
        // Without usable credentials the call waits one minute and returns, which keeps a calling
        // loop from spinning.
        if (authenticationModule == null)
        {
            FiberUtility.Sleep(1.Minutes());
            return;
        }
        var httpClientParameters = GetHttpClientParameters(ProxyProvider.GetProxyConfiguration(reverseProxyInformation.Proxy), 60.Minutes(), false);
        var uri = new Uri(reverseProxyInformation.Host, reverseProxyInformation.Namespace);
        var until = GalrozaOne.Time.Now.DateTimeUtc + maxTime;
        Log9.WriteDebug($"Remote server: using {uri} as server, authentication module is {authenticationModule.GetType().Name}");
        using var httpClient = new HttpClient(httpClientParameters, null, [.. HttpModule.Default.ConcatSingle(authenticationModule)]);
        var exceptIds = new HashSet<string>();
        var forwarders = new List<Fiber>();
        // Requests are polled until maxTime has elapsed (8 hours from ServeRemote). The loop
        // ends early when the server has nothing to hand out.
        while (GalrozaOne.Time.Now.DateTimeUtc < until)
            try
            {
                var (request, id) = GetRequest(httpClient, uri, exceptIds, exceptLocal);
                if (request == null)
                    // nothing to do
                    break;
                // The ID is recorded before the forwarding fiber starts, so the next poll already
                // excludes it. The fiber removes it once the response is posted.
                if (exceptLocal)
                    lock (exceptIds)
                        exceptIds.Add(id);

                Log9.WriteDebug($"Remote server: processing {request.Uri}");

                // Each request is served in its own fiber so polling continues while earlier
                // requests are still being answered. The HTTP client is disposed only after all
                // of them have finished, or the wait below gives up.
                forwarders.Add(Fiber.Start($"Remote#{id}", ForwardRemoteRequest, httpClient, handler, request, uri, id, exceptIds));
            }
            catch (TimeoutException)
            {
                // server is busy, we just exit
            }
            catch (HttpTransportException)
            {
                // too bad, connection was lost, to try again later
            }
            catch (Exception exception)
            {
                Log9.WriteWarning($"Exception in remote server: {exception}");
            }
        // A forwarder that hangs holds the next poll back no longer than the client's receive timeout.
        var waitUntil = GalrozaOne.Time.Now.DateTimeUtc + 60.Minutes();
        foreach (var forwarder in forwarders)
        {
            var remaining = waitUntil - GalrozaOne.Time.Now.DateTimeUtc;
            if (remaining <= TimeSpan.Zero || !forwarder.Wait(remaining))
                break;
        }
    }

    /// <summary>
    /// Gets the authentication module.
    /// </summary>
    private static IHttpModule? GetAuthenticationModule(ReverseProxyInformation reverseProxyInformation)
    {
        // A core authentication key takes precedence over a private key credential when both are
        // present.
        if (reverseProxyInformation.LiteralCoreAuthenticationKey != null)
            return new ScramClientAuthenticationModule(new CoreAuthenticationKey(reverseProxyInformation.AccountName, reverseProxyInformation.LiteralCoreAuthenticationKey.FromJsonString<AuthenticationKey>()));
        if (reverseProxyInformation.LiteralPrivateKeyCredential != null)
            return new AwsChallengeClientModule(PrivateKeyCredential.FromSerializable(SerializablePrivateKeyCredential.FromLiteral(reverseProxyInformation.LiteralPrivateKeyCredential)), uri => uri.Host == reverseProxyInformation.Host.Host);
        return null;
    }

    /// <summary>
    /// Gets the request.
    /// </summary>
    /// <param name="httpClient">The HTTP client.</param>
    /// <param name="uri">The URI.</param>
    /// <param name="exceptIds">The except ids.</param>
    /// <param name="exceptLocal">if set to <c>true</c> [except local].</param>
    /// <returns></returns>
    private static (HttpRequest? Request, string? ID) GetRequest(IHttpClient httpClient, Uri uri, ISet<string> exceptIds, bool exceptLocal)
    {
        var request = new HttpRequest(uri, "GET");
        // Request IDs still being served are sent as a comma-separated list, so the server does
        // not hand the same request out again.
        if (exceptLocal)
            lock (exceptIds)
                if (exceptIds.Count > 0)
                    request.SetHeader("X-GalrozaOne-Except-Remote-ID", string.Join(",", exceptIds));
        // 204 No Content means the server has no pending request.
        using var response = httpClient.SendRequest(request);
        if (response.StatusCode == System.Net.HttpStatusCode.NoContent)
            // nothing to be done
            return (null, null);
        var requestToForward = HttpRequest.ReadFromStream(response.ContentStream, httpClient.Modules);
        if (requestToForward == null)
            // nothing to do
            return (null, null);
        // The forwarded body is buffered before the response is disposed, since the request was
        // read from that response's stream.
        requestToForward.ContentStream?.BufferTransfer();
        var id = response["X-GalrozaOne-Remote-ID"];
        return (requestToForward, id);
    }

    /// <summary>
    /// Serves a remote request locally and posts the response back.
    /// </summary>
    /// <param name="httpClient">The HTTP client.</param>
    /// <param name="handler">The backup request handler.</param>
    /// <param name="request">The request to serve.</param>
    /// <param name="uri">The remote server URI.</param>
    /// <param name="id">The remote request ID.</param>
    /// <param name="exceptIds">The except ids.</param>
    private static void ForwardRemoteRequest(HttpClient httpClient, BackupRequestHandler handler, HttpRequest request, Uri uri, string id, ISet<string> exceptIds)
    {
        using var response = handler.Serve(request);
        using var writeRequest = new HttpRequest(uri, "POST").WithHeader("X-GalrozaOne-Remote-ID", id);
        // copy response to forwarded request content
        response.WriteToStream(writeRequest.ContentStream);
        // The response to the POST is disposed unread; only delivering the result matters.
        using (var responseFromTarget = httpClient.SendRequest(writeRequest))
        { }

        // This is reached only when serving and posting succeed. If either throws, the ID stays
        // excluded for the life of the set.
        lock (exceptIds)
            exceptIds.Remove(id);
    }

    /// <summary>
    /// Gets the HTTP client parameters: the proxy configuration, the receive timeout and the connection pool
    /// </summary>
    private static HttpClientParameters GetHttpClientParameters(ProxyConfiguration proxyConfiguration, TimeSpan receiveTimeout, bool globalConnectionPool)
    {
        return new HttpClientParameters { HttpProxy = proxyConfiguration.HttpProxy, ConnectProxy = proxyConfiguration.ConnectProxy, NameResolution = DnsEx.GetHostAddresses, ReceiveTimeout = receiveTimeout, GlobalConnectionPool = globalConnectionPool };
    }

    /// <summary>
    /// Gets the next backup time.
    /// </summary>
    /// <param name="handler">The backup request handler.</param>
    /// <param name="lastBackupTime">The last backup time.</param>
    /// <param name="lastForceCheck">The last forced check.</param>
    /// <returns></returns>
    private static DateTime? GetNextBackupTime(BackupRequestHandler handler, DateTime lastBackupTime, ref DateTime lastForceCheck)
    {
        try
        {
            // The forced check runs first, so its timestamp is updated even when computing the
            // schedule fails.
            var forceLoadAgent = ForceCheck(handler, ref lastForceCheck);
            var time = GetNextBackupTime(handler, forceLoadAgent, lastBackupTime);
            WriteTrace($"Next backup schedule is {time}");
            return time;
        }
        catch (Exception exception)
        {
            Log9.WriteError($"Unhandled exception while getting next backup schedule: {exception}");
        }
        // Null on failure; SleepUntil then waits five minutes and reports the target as not
        // reached.
        return null;
    }

    /// <summary>
    /// Watches the backup scheduler worker and restarts it when it exits or seems stuck.
    /// </summary>
    /// <param name="handler">The backup request handler.</param>
    private static void WatchBackupScheduler(BackupRequestHandler handler)
    {
        var progress = new SchedulerProgress();
        Fiber? fiber = null;
        while (true)
        {
            // A null fiber means the worker exited or was judged stuck, so a fresh one is started
            // with the same progress object. Heartbeat comparisons therefore carry across
            // restarts.
            if (fiber == null)
                fiber = Fiber.Start("BackupScheduler2", ScheduleBackups, handler, 3, progress);
            try
            {
                var lastHeartbeat = progress.Heartbeat;
                // Waits twice the longest single sleep (2 × 4 h = 8 h). When the worker is not
                // done by then and its heartbeat has not moved since before the wait, it is
                // treated as stuck and interrupted.
                if (fiber.Wait(MaximumAgentUpdateTime * 2))
                {
                    WriteTrace($"BackupScheduler2 thread exited, restarting");
                    fiber = null;
                }
                else if (progress.Heartbeat == lastHeartbeat)
                {
                    WriteTrace($"BackupScheduler2 thread seems stuck, restarting");
                    fiber.Interrupt();
                    fiber = null;
                }
            }
            catch (ThreadInterruptedException)
            {
                fiber?.Interrupt();
                break;
            }
        }
    }

    /// <summary>
    /// Enumerates the next backup times, until one is over.
    /// </summary>
    /// <param name="handler">The backup request handler.</param>
    /// <param name="lastBackupTime">The last backup time.</param>
    /// <returns></returns>
    private static IEnumerable<DateTime?> EnumerateNextBackupTimes(BackupRequestHandler handler, DateTime lastBackupTime)
    {
        // MinValue forces an agent load on the first iteration.
        var lastForceCheck = DateTime.MinValue;
        while (true)
        {
            var nextBackupTime = GetNextBackupTime(handler, lastBackupTime, ref lastForceCheck);
            yield return nextBackupTime;
            // Yields at least once. Enumeration ends once local time reaches the yielded time; a
            // null time never ends it, since the comparison is false.
            if (GalrozaOne.Time.Now.LocalDateTime >= nextBackupTime)
            {
                WriteTrace($"Over awaited backup schedule, exiting");
                yield break;
            }
        }
    }

    /// <summary>
    /// Checks and returns whether or not forced check.
    /// </summary>
    /// <param name="handler">The backup request handler.</param>
    /// <param name="lastForceCheck">The last forced check.</param>
    /// <returns></returns>
    private static bool ForceCheck(BackupRequestHandler handler, ref DateTime lastForceCheck)
    {
        var now = GalrozaOne.Time.Now.LocalDateTime;
        // The agent is reloaded every 5 minutes while alive, otherwise every 4 hours. For example,
        // the last check at 10:00 with the agent alive forces a reload after 10:05.
        var minimumTime = handler.IsAgentAlive() ? MinimumAgentUpdateTime : MaximumAgentUpdateTime;
        // The interval must be strictly exceeded; equality does not force.
        var force = now - lastForceCheck > minimumTime;
        if (force)
        {
            lastForceCheck = now;
            WriteTrace($"Forcing load agent");
        }
        return force;
    }

    /// <summary>
    /// Sleeps until the given time, at most <see cref="MaximumAgentUpdateTime"/>.
    /// </summary>
    /// <param name="time">The target time.</param>
    /// <param name="hasToStop">Tells whether sleep must stop.</param>
    /// <returns><c>true</c> when the target time is reached</returns>
    private static bool SleepUntil(DateTime? time, Func<bool>? hasToStop)
    {
        if (time == null)
        {
            WriteTrace($"Sleep until: no target defined");
            FiberUtility.Sleep(5.Minutes());
            return false;
        }

        var now = GalrozaOne.Time.Now.LocalDateTime;
        var remains = time.Value - now;
        // A target already past returns true without sleeping.
        if (remains <= 0.Seconds())
        {
            WriteTrace($"Sleep until: over target, exiting now");
            return true;
        }

        // Sleeps are capped at 4 hours and report false, so callers recompute the schedule before
        // the target. For example, a target 6 hours away sleeps 4 hours and returns false.
        if (remains > MaximumAgentUpdateTime)
        {
            WriteTrace($"Sleep until: too long, sleeping {MaximumAgentUpdateTime} (less than {remains})");
            DoSleepUntil(MaximumAgentUpdateTime, time.Value, hasToStop);
            return false;
        }
        WriteTrace($"Sleep until: {time}");
        DoSleepUntil(remains, time.Value, hasToStop);
        return true;
    }

    /// <summary>
    /// Sleeps by steps until the given time.
    /// </summary>
    /// <param name="remains">The time to sleep.</param>
    /// <param name="time">The target time.</param>
    /// <param name="hasToStop">Tells whether sleep must stop.</param>
    private static void DoSleepUntil(TimeSpan remains, DateTime time, Func<bool>? hasToStop)
    {
        // The bound is clamped to the target time in case the clock moved between the caller's
        // computation and here.
        var softUpperBound = GalrozaOne.Time.Now.LocalDateTime + remains;
        if (softUpperBound > time)
            softUpperBound = time;
        while (true)
        {
            // Stopping is checked at least every 5 minutes, since each sleep step is at most that
            // long.
            if (hasToStop?.Invoke() == true)
                break;
            var remainsEx = softUpperBound - GalrozaOne.Time.Now.LocalDateTime;
            if (remainsEx.TotalSeconds <= 0)
                return;
            // Each step is capped at 5 minutes, and the last step is shortened to the remaining
            // time. For example, 12 minutes left sleeps 5, 5, then 2.
            var sleepTime = 5.Minutes();
            if (remainsEx < sleepTime)
                sleepTime = remainsEx;
            Fiber.Sleep(sleepTime);
        }
    }

    private static void WriteTrace(FormattableString formattableString)
    {
        Log9.WriteDebug(FormattableStringUtility.Concat($"{new ColorMetaParameter(RgbColor.FromRgb(255, 192, 192))}", formattableString));
    }

    /// <summary>
    /// Restarts the service when the .NET runtime version is not supported.
    /// </summary>
    private static void RestartIfRuntimeUnsupported()
    {
        // An unsupported .NET runtime makes the service restart itself.
        if (!PlatformProvider.GetImplementation<IRuntimeInformationProvider>().IsDotNetRunTimeVersionSupported)
            PlatformProvider.GetImplementation<IServiceController>().RestartSelf();
    }

    /// <summary>
    /// Progress of the backup scheduler worker, used to detect when it is stuck
    /// </summary>
    private sealed class SchedulerProgress
    {
        /// <summary>
        /// Compared by the watcher before and after its wait. The worker must change it within 8
        /// hours or it gets restarted.
        /// </summary>
        public long Heartbeat;
    }

    /// <summary>
    /// Tells whether the service start was logged
    /// </summary>
    private sealed class AgentStartState
    {
        /// <summary>
        /// Guarded by locking on the instance itself.
        /// </summary>
        public bool Started;
        /// <summary>
        /// The name of the credential the log writer was built for.
        /// </summary>
        public string? CredentialName;
    }
}
