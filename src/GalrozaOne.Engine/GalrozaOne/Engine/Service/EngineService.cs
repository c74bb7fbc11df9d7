/*
 * Supports a background engine service. It compares the agent's version with the last setup-update
 * version stored on the server and records an upgrade, writes service start, stop and keepalive
 * log entries, and swaps the session log writer when a new credential arrives. It also runs a
 * remote-request loop: it polls a server over HTTP for serialized requests, hands each one to the
 * backup transaction on its own fiber, and posts the reply back tagged with the same remote ID.
 * Scheduling helpers work out the next backup run and sleep toward it in slices of at most five
 * minutes. Dependencies are set through injector methods, not constructors.
 */
using System.Net;
using System.Security.Cryptography.X509Certificates;
using GalrozaOne.Backup;
using GalrozaOne.Core;
using GalrozaOne.Core.Http;
using GalrozaOne.Core.Log;
using GalrozaOne.Core.Objects.Network;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Drawing;
using GalrozaOne.Engine.Log;
using GalrozaOne.Exceptions;
using GalrozaOne.Http;
using GalrozaOne.Http.IO.ContentStream;
using GalrozaOne.Information;
using GalrozaOne.Information.Platform;
using GalrozaOne.Log;
using GalrozaOne.Log.Descriptors;
using GalrozaOne.Log.Parameters;
using GalrozaOne.MetaAssembly;
using GalrozaOne.MrAdvice.Annotation;
using GalrozaOne.MrAdvice.Introduction;
using GalrozaOne.Net.Probe.Network;
using GalrozaOne.Net.Proxy;
using GalrozaOne.Reflection;
using GalrozaOne.Security;
using GalrozaOne.Security.Credentials.Universal;
using GalrozaOne.Serialization;
using GalrozaOne.Server;
using GalrozaOne.Server.Client.Http;
using GalrozaOne.Server.Client.Unified;
using GalrozaOne.Service;
using GalrozaOne.SystemService;
using GalrozaOne.Threading;
using GalrozaOne.Time;
using GalrozaOne.Utility;
using GalrozaOne.Values;

namespace GalrozaOne.Engine.Service
{
    public class EngineService
    {
        #region Constant

        /// <summary>
        /// Five minutes: the setup stale period when the session is offline.
        /// </summary>
        private static readonly TimeSpan PublicKeepAliveEvery = UnitsUtility.mn(5);
        /// <summary>
        /// Four hours: the setup stale period when the session is online, and the longest single
        /// wait SleepUntil allows before returning to recompute.
        /// </summary>
        private static readonly TimeSpan PrivateKeepAliveEvery = UnitsUtility.h(4);

        #endregion

        #region Service

        /// <summary>
        /// Each dependency below has the same shape: a private field, a private setter marked
        /// InjectDependency, and a protected read-only property; the fields stay null until
        /// injection runs.
        /// </summary>
        private IAbstractFactory abstractFactory; [InjectDependency] private void InjectAbstractFactory(IAbstractFactory value) { abstractFactory = value; } protected IAbstractFactory AbstractFactory { get { return abstractFactory; } }
        private IProductInformationProvider productInformationProvider; [InjectDependency] private void InjectProductInformationProvider(IProductInformationProvider value) { productInformationProvider = value; } protected IProductInformationProvider ProductInformationProvider { get { return productInformationProvider; } }
        private INetworkProbeProvider networkProbeProvider; [InjectDependency] private void InjectNetworkProbeProvider(INetworkProbeProvider value) { networkProbeProvider = value; } protected INetworkProbeProvider NetworkProbeProvider { get { return networkProbeProvider; } }
        private ISystemLogger systemLogger; [InjectDependency] private void InjectSystemLogger(ISystemLogger value) { systemLogger = value; } protected ISystemLogger SystemLogger { get { return systemLogger; } }
        private IProcessInformationProvider processInformationProvider; [InjectDependency] private void InjectProcessInformationProvider(IProcessInformationProvider value) { processInformationProvider = value; } protected IProcessInformationProvider ProcessInformationProvider { get { return processInformationProvider; } }
        private IFirewallProvider firewallProvider; [InjectDependency] private void InjectFirewallProvider(IFirewallProvider value) { firewallProvider = value; } protected IFirewallProvider FirewallProvider { get { return firewallProvider; } }

        #endregion

        /// <summary>
        /// Shared across calls so the service-start values are logged once; the instance itself is
        /// also the lock object in LogInitialValues.
        /// </summary>
        private sealed class EngineParameters
        {
            public bool InitialValuesLogged;
        }

        /// <summary>
        /// Reads the latest SetupUpdate entry from the server and writes a new one only when the
        /// agent version differs. On a first install the previous version is null, so the entry is
        /// written without a PreviousVersion value.
        /// </summary>
        private static void UpdateServiceData(PrilanixClientInformation prilanixClientInformation)
        {
            Version? perviousVersion = null;
            var proxyConfiguration = ProxyProvider.GetProxyConfiguration(prilanixClientInformation.Proxy);
            var prilanixApi9ClientParameters = new PrilanixApi9ClientParameters(prilanixClientInformation.Credential, prilanixClientInformation.ServerNodes, false);
            var prilanixClientParameters = new PrilanixClientParameters(proxyConfiguration, prilanixClientInformation.AllowInvalidCertificate);
            // The client is disposed when the comparison ends; the new entry is written through
            // the global Log9 path, not through this client.
            using (var prilanixClient = PrilanixApi9Client.Create(prilanixApi9ClientParameters, prilanixClientParameters))
            {
                // The null-conditional chain yields null if the data service, the entry or its
                // version value is absent; SingleOrDefault throws if the server returns more than
                // one latest entry.
                perviousVersion = prilanixClient.AsService<IDataPrilanixApi9>()?.GetLatestData(CoreEvent9.SetupUpdate)
                    .SingleOrDefault()?.TryGet<VersionValue>()?.Value;

                var currentVersion = prilanixClientInformation.Agent.Version;
                if (currentVersion.Value != perviousVersion)
                {
                    var setupUpdateEntry = CoreEvent9.SetupUpdate.GetLog9Entry(currentVersion);
                    // For example, an upgrade from 1.2 to 1.3 writes 1.3 as the entry value and
                    // 1.2 as PreviousVersion.
                    if (perviousVersion != null)
                        setupUpdateEntry = setupUpdateEntry.WithValue(ValueInstance.PreviousVersion, (VersionValue)perviousVersion);
                    setupUpdateEntry.Write();
                }
            }
        }

        /// <summary>
        /// Null until the first stop is logged; it limits stop logging to one real reason per
        /// service instance.
        /// </summary>
        private ServiceStopReason? lastServiceStopReason;

        /// <summary>
        /// Only the first specific stop reason is logged. NotSpecified can later be replaced:
        /// NotSpecified then ComputerShutdown writes two entries, while ComputerShutdown then
        /// NotSpecified writes only the first.
        /// </summary>
        private void LogServiceStop(ILog9Writer writer, ServiceStopReason reason)
        {
            if (lastServiceStopReason == reason)
                return;
            if (lastServiceStopReason.HasValue && lastServiceStopReason != ServiceStopReason.NotSpecified)
                return;
            lastServiceStopReason = reason;
            // Any reason other than hibernate or shutdown, NotSpecified included, maps to the
            // generic service-stop event.
            var log9EventDescriptor = reason switch
            {
                ServiceStopReason.ComputerHibernate => CoreEvent9.ServiceStopComputerHibernate,
                ServiceStopReason.ComputerShutdown => CoreEvent9.ServiceStopComputerShutdown,
                _ => CoreEvent9.ServiceStopService,
            };
            writer.Write(log9EventDescriptor.GetLog9Entry().ToSingleton());
        }

        /// <summary>
        /// Replaces the session's log writer only when the incoming credential name differs from
        /// the one it already holds, so repeated calls with the same credential do nothing.
        /// </summary>
        private static void SetLogWriter(PrilanixClientInformation prilanixClientInformation, SessionLog9Writer sessionWriter, EngineParameters engineParameters)
        {
            var ConnectionWriteDebugTag = new ColorMetaParameter(null, RgbColor.FromRgb(64, 64, 64));
            // A null client-information object or a null credential leaves the current writer in
            // place and only logs a warning.
            if (prilanixClientInformation?.Credential != null)
            {
                Log9.WriteDebug($"{ConnectionWriteDebugTag}Got private key");
                if (prilanixClientInformation.Credential.Name != sessionWriter.GetCredential()?.Name)
                {
                    Log9.WriteDebug($"{ConnectionWriteDebugTag}... for {prilanixClientInformation.Credential.Name}");
                    var proxyConfiguration = ProxyProvider.GetProxyConfiguration(prilanixClientInformation.Proxy);
                    var prilanixClientParameters = new PrilanixClientParameters(proxyConfiguration, prilanixClientInformation.AllowInvalidCertificate);
                    var logWriter = new PrilanixDataLog9Writer(prilanixClientInformation.Credential, prilanixClientInformation.ServerNodes, prilanixClientParameters);
                    sessionWriter.SetLogWriter(logWriter);
                    // The credential is stored after the writer so the next call's name comparison
                    // sees the new credential.
                    sessionWriter.SetCredential(prilanixClientInformation.Credential);
                    // Service-start values need a server-backed writer, so they are logged only
                    // after one is attached; LogInitialValues itself ensures this happens once.
                    LogInitialValues(prilanixClientInformation, engineParameters);
                }
            }
            else
                Log9.WriteWarning($"{ConnectionWriteDebugTag}Got NO private key (keeping current writer)");
        }

        /// <summary>
        /// The lock and flag make sure that only the first caller writes the ServiceStart entry
        /// with the agent's dimensional values; later or concurrent callers return without writing.
        /// </summary>
        private static void LogInitialValues(PrilanixClientInformation prilanixClientInformation, EngineParameters engineParameters)
        {
            lock (engineParameters)
            {
                if (engineParameters.InitialValuesLogged)
                    return;
                var values = new Dictionary<string, Dimensional.Value>();
                prilanixClientInformation.Agent.AddDimensionalValues(values);
                CoreEvent9.ServiceStart.GetLog9Entry().WithValues(values).Write();
                // The flag is set only after Write returns, so if writing throws, a later call
                // tries again.
                engineParameters.InitialValuesLogged = true;
            }
        }

        /// <summary>
        /// Writes one keepalive entry built from the given event descriptor through the supplied
        /// writer.
        /// </summary>
        [Fork(KillExisting = true)]
        private void SendKeepAlive(VoidLog9EventDescriptor entryPrototype, ILog9Writer writer, TimeSpan? ttl)
        {
            var KeepAliveDebugTag = new ColorMetaParameter(null, RgbColor.FromRgb(128, 64, 0));
            Log9.WriteDebug($"{KeepAliveDebugTag}Sending keepalive");
            var entry = entryPrototype.GetLog9Entry();
            // A TTL makes the entry expire at now plus ttl; for example, a ttl of five minutes at
            // 12:00 gives an expiry of 12:05. A null ttl writes an entry with no expiry.
            if (ttl != null)
                entry = entry.WithTtl(Now.DateTimeOffset + ttl.Value);
            writer.Write(entry.ToReadOnlySingleton());
        }

        /// <summary>
        /// Runs send against the agent and returns defaultResult on failure. A ConnectionException
        /// is dropped silently because it is an expected outcome; any other exception is logged as
        /// a warning first.
        /// </summary>
        private static TResult SafeSend<TResult>(IAgentApi agent, Func<IAgentApi, TResult> send, TResult defaultResult)
        {
            try
            {
                return send(agent);
            }
            catch (ConnectionException)
            {
            }
            catch (Exception ex)
            {
                Log9.WriteWarning($"Unexpected exception on SafeSend(): {ex}");
            }
            return defaultResult;
        }

        private static IAgentApi GetAgentApi(BackupTransaction backupTransaction) => backupTransaction.GetOrCreateAgentApi();

        /// <summary>
        /// Event handler that forwards the unhandled exception to the common logging path.
        /// </summary>
        private void OnUnhandledExceptionEvent(object sender, UnhandledExceptionEventArgs e)
        {
            var exception = (Exception)e.ExceptionObject;
            EngineServiceUnhandledException(exception);
        }

        /// <summary>
        /// Writes to the system logger first, then to Log9 inside an empty catch, so a failing Log9
        /// cannot raise a second exception from the handler.
        /// </summary>
        private void EngineServiceUnhandledException(Exception exception)
        {
            SystemLogger.WriteError("EngineServer - Unhandled exception: " + exception.ToDisplayString());
            try
            {
                Log9.WriteError($"{exception}");
            }
            catch
            {
            }
        }

        private static void WriteAgentTransaction()
        {
            // Writes a "service" title line into the log.
            Log9Utility.WriteTitle("service");
        }

        /// <summary>
        /// Only the "/s9/remote" namespace starts the proxy loop, for eight hours. Inside this
        /// branch the namespace is "/s9/remote", so the last argument evaluates to true.
        /// </summary>
        private static void RunRemoteAgent(BackupTransaction session, ReverseProxyInformation reverseProxyInformation, bool? propagateException)
        {
            if (reverseProxyInformation.Namespace == "/s9/remote")
            {
                Log9.WriteDebug("Running remote server");
                RunRemoteProxy(session, reverseProxyInformation, TimeSpan.FromHours(8), reverseProxyInformation.Namespace != "remote");
            }
        }

        /// <summary>
        /// Long-poll loop. Each iteration fetches one pending request, starts a fiber to process
        /// it, and polls again until the timeout date passes.
        /// </summary>
        private static void RunRemoteProxy(BackupTransaction session, ReverseProxyInformation backupTransaction, TimeSpan timeout, bool singleRequest)
        {
            IHttpModule httpModule = null!;
            // A literal core authentication key takes precedence and selects SCRAM; otherwise a
            // literal private-key credential selects the challenge module.
            if (backupTransaction.LiteralCoreAuthenticationKey != null)
            {
                var authenticationKey = JsonHelper.FromJsonString<AuthenticationKey>(backupTransaction.LiteralCoreAuthenticationKey);
                httpModule = new ScramClientAuthenticationModule(new CoreAuthenticationKey(backupTransaction.AccountName, authenticationKey));
            }
            else if (backupTransaction.LiteralPrivateKeyCredential != null)
            {
                var privateKeyCredential = PrivateKeyCredential.FromSerializable(SerializablePrivateKeyCredential
                    .FromLiteral(backupTransaction.LiteralPrivateKeyCredential));
                httpModule = new AWSChallengeClientAuthenticationModule(privateKeyCredential);
            }

            var proxyConfiguration = ProxyProvider.GetProxyConfiguration(backupTransaction.Proxy);
            // Ten-minute receive timeout without the global connection pool, so that a poll can
            // wait on the server.
            var remoteClientParameters = GetRemoteClientParameters(proxyConfiguration, UnitsUtility.mn(10), false);
            var remoteUri = new Uri(backupTransaction.Host, backupTransaction.Namespace);
            var timeoutDate = Now.DateTimeUtc + timeout;
            using (var httpClient = new HttpClient(remoteClientParameters, default, HttpModule.Default.ConcatSingle(httpModule).ToArray()))
            {
                var requestIDs = new HashSet<string>();
                while (Now.DateTimeUtc < timeoutDate)
                {
                    try
                    {
                        (var remoteRequest, var requestID) = GetServerRequest(httpClient, remoteUri, requestIDs, singleRequest);
                        if (remoteRequest == null)
                        {
                            Log9.WriteWarning("Remote server: got null request");
                            continue;
                        }
                        // In single-request mode the ID is recorded before the fiber starts, so
                        // the next poll already asks the server to skip it.
                        if (singleRequest)
                            lock (requestIDs)
                                requestIDs.Add(requestID!);
                        Log9.WriteDebug($"Remote server: processing {remoteRequest.Uri}");
                        Fiber.Start("Remote#" + requestID!, SendRemoteResponse, httpClient, session, remoteRequest, remoteUri, requestID!, requestIDs);
                    }
                    catch (Exception ex)
                    {
                        Log9.WriteWarning($"Exception in remote server: {ex}");
                    }
                }
            }
        }

        /// <summary>
        /// Returns the request together with its remote ID, or two nulls when the server answered
        /// 204 No Content or the body held no request.
        /// </summary>
        private static (HttpRequest?, string?) GetServerRequest(IHttpClient httpClient, Uri remoteUri, ISet<string> requestIDs, bool singleRequest)
        {
            var httpRequest = new HttpRequest(remoteUri);
            // The exclusion header lists the in-flight IDs joined by commas; with "a" and "b"
            // pending it reads "a,b". With an empty set no header is sent.
            if (singleRequest)
                lock (requestIDs)
                    if (requestIDs.Count > 0)
                        httpRequest.SetHeader("X-GalrozaOne-Except-Remote-ID", string.Join(",", requestIDs));
            using (var httpResponse = httpClient.SendRequest(httpRequest))
            {
                if (httpResponse.StatusCode == HttpStatusCode.NoContent)
                    return (null, null);
                // The response body is itself a serialized HTTP request, parsed with the same
                // modules the client uses.
                var remoteRequest = HttpRequest.ReadFromStream(httpResponse.ContentStream, httpClient.Modules);
                if (remoteRequest == null)
                    return (null, null);
                // Called while the response is still open, before the using block disposes it.
                remoteRequest.ContentStream?.BufferTransfer();
                string? requestID = httpResponse["X-GalrozaOne-Remote-ID"];
                return (remoteRequest, requestID);
            }
        }

        /// <summary>
        /// Runs on its own fiber. It processes one forwarded request through the backup transaction
        /// and returns the result to the server.
        /// </summary>
        private static void SendRemoteResponse(HttpClient httpClient, BackupTransaction session,
            HttpRequest remoteRequest, Uri remoteUri, string requestID, ISet<string> requestIDs)
        {
            using (var httpResponse = session.ProcessRequest(remoteRequest))
            using (var httpRequest = new HttpRequest(remoteUri, "POST")
                .WithHeader("X-GalrozaOne-Remote-ID", requestID))
            {
                // The whole local response, status and headers included, is serialized into the
                // POST body; the server matches it to its request by the X-GalrozaOne-Remote-ID
                // header.
                httpResponse.WriteToStream(httpRequest.ContentStream, protocolOptions: HttpProtocolOptions.Http11Secure);
                // The server's reply to the POST is disposed without being read.
                using (httpClient.SendRequest(httpRequest))
                {
                }
                // Removing the ID lets later polls stop excluding it; the lock matches the ones in
                // the polling loop.
                lock (requestIDs)
                    requestIDs.Remove(requestID);
            }
        }

        /// <summary>
        /// Copies both proxy settings and uses DnsEx for host-name resolution.
        /// </summary>
        private static HttpClientParameters GetRemoteClientParameters(ProxyConfiguration proxyConfiguration, TimeSpan timeout, bool globalConnectionPool)
        {
            var remoteClientParameters = new HttpClientParameters
            {
                HttpProxy = proxyConfiguration.HttpProxy,
                ConnectProxy = proxyConfiguration.ConnectProxy,
                NameResolution = Net.Name.DnsEx.GetHostAddresses,
                ReceiveTimeout = timeout,
                GlobalConnectionPool = globalConnectionPool
            };
            return remoteClientParameters;
        }

        private static void ScheduleBackupOnWake(BackupTransaction session)
        {
            SetScheduler(session,
                (transaction, forced, nextRun) => SafeSend(transaction.GetOrCreateAgentApi(), agent => SetNextWake(agent, nextRun, forced)),
                () => true);
        }

        /// <summary>
        /// Infinite sequence of next-run times. Because lastForcedSetup starts at MinValue, the
        /// first computation always forces setup.
        /// </summary>
        private static IEnumerable<DateTimeOffset?> ScheduleBackupShortTime(BackupTransaction session, DateTimeOffset date)
        {
            var lastForcedSetup = DateTimeOffset.MinValue;
            while (true)
            {
                var nextRun = ScheduleBackupFarTime(session, date, ref lastForcedSetup);
                yield return nextRun;

                var now = Now.DateTimeOffset;
                // The sequence ends only after it has yielded a non-null run time that is now in
                // the past; a null from a failed computation keeps it going.
                if (nextRun != null && now >= nextRun.Value)
                {
                    WriteDebugForced($"Over awaited backup schedule, exiting");
                    break;
                }
            }
        }

        /// <summary>
        /// Any exception is logged and turned into null, which the sleep logic treats as "no
        /// target".
        /// </summary>
        private static DateTimeOffset? ScheduleBackupFarTime(BackupTransaction session, DateTimeOffset date, ref DateTimeOffset lastForcedSetup)
        {
            try
            {
                var forceSetup = ForceAgentSetup(session, ref lastForcedSetup);
                var nextSchedule = GetNextRun(session, forceSetup, date);
                WriteDebugForced($"Next backup schedule is {nextSchedule}");
                return nextSchedule;
            }
            catch (Exception e)
            {
                Log9.WriteError($"Unhandled exception while getting next backup schedule: {e}");
            }
            return default;
        }

        /// <summary>
        /// Forces setup once the stale period has passed since the last forced one. For example,
        /// offline with the last forced setup six minutes ago, 6 &gt; 5 minutes forces it and
        /// resets the timestamp. Online, the same case waits until four hours have passed.
        /// </summary>
        private static bool ForceAgentSetup(BackupTransaction session, ref DateTimeOffset lastForcedSetup)
        {
            var now = Now.DateTimeOffset;
            var setupStalePeriod = session.IsOffline() ? PublicKeepAliveEvery : PrivateKeepAliveEvery;
            var forceSetup = now - lastForcedSetup > setupStalePeriod;
            if (forceSetup)
                lastForcedSetup = now;
            // The debug line is written whether or not setup is forced.
            WriteDebugForced($"Forcing load agent");
            return forceSetup;
        }

        /// <summary>
        /// Returns true when the target time has been reached, and false when the caller should
        /// recompute and call again.
        /// </summary>
        private static bool SleepUntil(DateTimeOffset? d)
        {
            // Without a target it waits five minutes and asks for a recompute.
            if (d == null)
            {
                WriteDebugForced($"Sleep until: no target defined");
                Fiber.Sleep(UnitsUtility.mn(5));
                return false;
            }
            var now = Now.DateTimeOffset;
            var remaining = d.Value - now;
            if (remaining <= UnitsUtility.s(0))
            {
                WriteDebugForced($"Sleep until: over target, exiting now");
                return true;
            }
            // Long waits are cut at four hours. A target ten hours away sleeps four hours and
            // returns false, so the schedule is recomputed before the target.
            if (remaining > PrivateKeepAliveEvery)
            {
                WriteDebugForced($"Sleep until: too long, sleeping {PrivateKeepAliveEvery} (less than {remaining})");
                SleepUntil(PrivateKeepAliveEvery, d.Value);
                return false;
            }
            WriteDebugForced($"Sleep until: {d}");
            SleepUntil(remaining, d.Value);
            return true;
        }

        /// <summary>
        /// Sleeps until the earlier of now plus sleepFor and until, in slices of at most five
        /// minutes, reading the clock again each time. A 12-minute wait sleeps 5, 5, then 2
        /// minutes.
        /// </summary>
        private static void SleepUntil(TimeSpan sleepFor, DateTimeOffset until)
        {
            var finalDate = Now.DateTimeOffset + sleepFor;
            if (finalDate > until)
                finalDate = until;
            while (true)
            {
                var remaining = finalDate - Now.DateTimeOffset;
                if (remaining.TotalSeconds <= 0)
                    return;
                var sleepDelta = UnitsUtility.mn(5);
                if (remaining < sleepDelta)
                    sleepDelta = remaining;
                Fiber.Sleep(sleepDelta);
            }
        }

        /// <summary>
        /// Prefixes scheduling debug lines with their own colour tag, distinct from the connection
        /// and keepalive tags.
        /// </summary>
        private static void WriteDebugForced(FormattableString tagText) =>
            Log9.WriteDebug(FormattableStringUtility.Concat(
                    $"{new ColorMetaParameter(RgbColor.FromRgb(255, 192, 192), null)}",
                    tagText));

        /// <summary>
        /// If the runtime reports that its .NET version is not supported, the service asks its own
        /// controller to restart it; otherwise nothing happens.
        /// </summary>
        private static void ScheduleHibernateOnSleep()
        {
            var s = PlatformProvider.GetImplementation<IRuntimeInformationProvider>();
            if (!s.IsDotNetRunTimeVersionSupported)
            {
                var sc = PlatformProvider.GetImplementation<IServiceController>();
                sc.RestartSelf();
            }
        }
    }
}
