/*
 * Receives HTTP-formatted messages from a messaging server, parses each into a request, gives it a
 * context that depends on where it came from, runs it through authentication modules and a chain
 * of handlers, and writes the response back. The constructor registers the handlers and
 * authentication modules and routes unhandled exceptions to the loggers. It also starts a
 * parent-watching fiber and a one-minute watchdog. Run then blocks until a shared manual-reset end
 * event is set, either by an exit request from the engine, by the parent process disappearing, or
 * by ten idle minutes. The class also answers the authentication modules' account queries from the
 * configured core account, its legacy password, public key and SCRAM keys. When the authentication
 * key's realm is not "AuthKey", it upgrades that key on a separate fiber.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Authentication;
using System.Threading;
using GalrozaOne.Activity;
using GalrozaOne.Backup.Api;
using GalrozaOne.Backup.Reset;
using GalrozaOne.Core.Backup9.Session;
using GalrozaOne.Core.Exceptions;
using GalrozaOne.Core.Http;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Core.Security.Keyrings;
using GalrozaOne.Diagnostic;
using GalrozaOne.Events;
using GalrozaOne.Exceptions;
using GalrozaOne.Http;
using GalrozaOne.Http.Security;
using GalrozaOne.Information;
using GalrozaOne.IO;
using GalrozaOne.IO.FS9.Exceptions;
using GalrozaOne.Log;
using GalrozaOne.Memory;
using GalrozaOne.Net.Http;
using GalrozaOne.Net.Http.Rest;
using GalrozaOne.Reflection;
using GalrozaOne.Remoting;
using GalrozaOne.Scram.Authentication;
using GalrozaOne.Scram.Http;
using GalrozaOne.Security;
using GalrozaOne.Security.Cryptography.Certificate;
using GalrozaOne.Server;
using GalrozaOne.Server.Client.Unified;
using GalrozaOne.Threading;
using GalrozaOne.Utility;
using JetBrains.Annotations;

namespace GalrozaOne.Backup
{
    /// <summary>
    /// The agent's request handler: answers the requests the engine sends through the messaging server
    /// </summary>
    public class BackupRequestHandler : IDisposable, IAccountCheckPasswordAuthentication, IAccountGetPasswordAuthentication,
        IAccountChallengeAuthentication, IRealmScramAuthenticationInformations
    {
        /// <summary>
        /// Read by the authentication callbacks, the watchdog and the key upgrade; its change
        /// notification re-runs the authentication key check.
        /// </summary>
        private Agent.Configuration.AgentConfiguration AgentConfiguration { get; }
        private readonly IMemoryAuditProvider _memoryAuditProvider;
        private readonly Log.ISystemLogger _systemLogger;
        private readonly IProductInformationProvider _productInformationProvider;
        private readonly IProcessInformationProvider _processInformationProvider;
        private readonly IProcessProvider _processProvider;
        /// <summary>
        /// Queried on each watchdog tick; an active transfer counts as activity and keeps the agent
        /// alive.
        /// </summary>
        private readonly TransferSessionsProvider _transferSessionProvider;
        /// <summary>
        /// Raised when the engine reports a new console parent, after _parentPid has been updated,
        /// so WatchParent follows the new process.
        /// </summary>
        public event EventHandler<SetConsoleParentEventArgs> SetConsoleParentRequest;
        /// <summary>
        /// Manual-reset, so once any exit path sets it, it stays signalled for both WaitExitRequest
        /// and WatchParent. Setting it is the only way Run gets past its wait.
        /// </summary>
        private readonly EventWaitHandle _endEvent = new ManualResetEvent(false);
        /// <summary>
        /// Handlers tried for every request, whatever its origin.
        /// </summary>
        private readonly IList<IHttpRequestHandler> _contextualRequestHandlers = new List<IHttpRequestHandler>();
        /// <summary>
        /// Handlers tried ahead of the contextual ones, and only for Attach-origin requests; this
        /// holds the agent REST API.
        /// </summary>
        private readonly IList<IHttpRequestHandler> _globalRequestHandlers = new List<IHttpRequestHandler>();
        /// <summary>
        /// Authentication modules that see every accepted request before any handler runs, and
        /// every response before it is written.
        /// </summary>
        private readonly IList<IHttpServerModule> _globalHttpServerModules = new List<IHttpServerModule>();
        /// <summary>
        /// A value of 0 or below means there is no parent to watch (see ParentHasExited). Set by
        /// Run and by the engine's console-parent request.
        /// </summary>
        private int _parentPid;
        /// <summary>
        /// Handle returned by the periodic start; it is disposed in Dispose.
        /// </summary>
        private readonly IDisposable _watchDog;

        [UsedImplicitly]
        public BackupRequestHandler(
           Agent.Configuration.AgentConfiguration agentConfiguration,
            IMemoryAuditProvider memoryAuditProvider,
            Log.ISystemLogger systemLogger,
            IProductInformationProvider productInformationProvider,
            IProcessInformationProvider processInformationProvider,
            IProcessProvider processProvider,
            TransferSessionsProvider transferSessionsProvider,
            AgentApi agentApi,
           IAgentCoreApi9 agentCoreApi9, SessionAuthenticationRestRequestHandler sessionAuthenticationRestRequestHandler)
        {
            AgentConfiguration = agentConfiguration;
            _memoryAuditProvider = memoryAuditProvider;
            _systemLogger = systemLogger;
            _productInformationProvider = productInformationProvider;
            _processInformationProvider = processInformationProvider;
            _processProvider = processProvider;
            _transferSessionProvider = transferSessionsProvider;
            // AppDomain and fiber unhandled exceptions both go to the same handler, so failures on
            // background fibers are logged as well.
            AppDomain.CurrentDomain.UnhandledException += AppDomainUnhandledException;
            Fiber.UnhandledException += AppDomainUnhandledException;
            _processInformationProvider.SetCurrentProcessName(".Agent");


            // Checked once now and again on every configuration change, because the core account
            // may only be configured later.
            CheckAuthenticationKey();
            AgentConfiguration.ChangeNotification.Add((h, s) => CheckAuthenticationKey());
            var stopwatch = Stopwatch.StartNew();
            Log9.WriteDebug("Loading Core AppDomain");

            Log9.WriteLowDebug("Creating REST Core Handler");
            // The core API is served through the session-authenticated handler, which is
            // contextual and therefore reachable from every accepted origin.
            sessionAuthenticationRestRequestHandler.Add(agentCoreApi9);
            Log9.WriteLowDebug("Creating REST Process Handler");
            // The agent API sits in a global handler, reachable only by Attach-origin requests.
            RestRequestHandler agentRestRequestHandler = new RestRequestHandler(true) {agentApi};

            Log9.WriteLowDebug("Creating REST Process Handler");
            var setupPageHandler = new SetupPageHandler(AgentConfiguration);
            var resetConfigurationRequestHandler = new ResetConfigurationRequestHandler(AgentConfiguration);
            // Setting the end event here releases WaitExitRequest, so Run returns and the engine's
            // exit request ends the agent.
            agentApi.ExitRequest += (h, s) =>
            {
                Log9.WriteDebug("Got exit request from engine");
                _endEvent.Set();
            };
            agentApi.SetConsoleParentRequest += (h, s) =>
            {
                _parentPid = s.Pid;
                SetConsoleParentRequest.Raise(this, s);
            };
            // The order of these adds is the order ProcessRequest tries the handlers: agent API
            // (Attach only), then session authentication, setup page and configuration reset.
            _globalRequestHandlers.Add(agentRestRequestHandler);
            _contextualRequestHandlers.Add(sessionAuthenticationRestRequestHandler);
            _contextualRequestHandlers.Add(setupPageHandler);
            _contextualRequestHandlers.Add(resetConfigurationRequestHandler);
            // add default Backup authentications
            _globalHttpServerModules.Add(new BasicHttpServerAuthenticationModule(this, _productInformationProvider.ProductInformation.InternalName));
            _globalHttpServerModules.Add(new DigestHttpServerAuthenticationModule(this, _productInformationProvider.ProductInformation.InternalName));
            _globalHttpServerModules.Add(new AWSChallengeHttpServerAuthenticationModule(this));
            _globalHttpServerModules.Add(new ScramHttpServerAuthenticationModule(this, _productInformationProvider.ProductInformation.InternalName));
            _memoryAuditProvider.CollectDelay = 5.Minutes();

            // WatchParent loops on its own fiber; WatchDog is called once a minute.
            Fiber.Start("WatchParent", WatchParent);
            _watchDog = Fiber.StartEvery(WatchDog, 1.Minutes(), "WatchDog", true);
            stopwatch.WriteDebugPerformance($"Core AppDomain loaded");
        }

        void IDisposable.Dispose()
        {
            // Stops the periodic watchdog, then disposes both handler lists.
            _watchDog.Dispose();
            _contextualRequestHandlers.SafeDispose();
            _globalRequestHandlers.SafeDispose();
        }

        /// <summary>
        /// Runs the inside backup.
        /// </summary>
        /// <param name="messagingServer">The messaging server.</param>
        /// <param name="parentPid">The parent pid.</param>
        public void Run(IMessagingServer messagingServer, int parentPid)
        {
            // Overrides any pid set earlier; the engine can change it later through the
            // console-parent request.
            _parentPid = parentPid;
            Log9.Write($"Backup engine started (parent={_parentPid})");
            try
            {
                // Subscribed before Start so that messages delivered as soon as the server starts
                // reach the handler. The finally removes the subscription even when Start or the
                // wait throws.
                messagingServer.Message += MessagingServerMessage;
                messagingServer.Start();
                WaitExitRequest();
            }
            finally
            {
                Log9.Write("Backup engine ending");
                messagingServer.Message -= MessagingServerMessage;
            }
        }

        private void WaitExitRequest()
        {
            // Waits in 10-second slices; the empty loop exits only once the event is signalled.
            // Any exception from the wait ends it silently, so Run proceeds to its cleanup.
            var tooLong = 10.Seconds();
            try
            {
                do { } while (!_endEvent.WaitOne(tooLong));
                Log9.WriteDebug("Received end signal");
            }
            catch
            {
                // ignored
            }
        }


        private void MessagingServerMessage(object sender, MessageEventArgs messageEventArgs)
        {
            Log9.WriteDebug("Got message");
            // A null parse result means the message was not a readable request; it is dropped and
            // no response is written.
            using (var request = HttpRequest.ReadFromStream(messageEventArgs.Message.RequestStream.Retain()))
            {
                if (request == null)
                {
                    Log9.WriteDebug("Got invalid message");
                    return;
                }
                Log9.WriteDebug($"Message: {request.Method} {request.Uri}");

                var context = new HttpRequestContext();

                // Only Attach sets isLocal, and that flag is what opens the global handlers to a
                // request.
                var isLocal = false;
                switch ((BackupRequestOrigin) messageEventArgs.Message.Origin)
                {
                    case BackupRequestOrigin.Attach:
                        isLocal = true;
                        break;
                    case BackupRequestOrigin.LocalConsole:
                        // Local console requests appear to the handlers as coming from loopback,
                        // port 0.
                        context.ClientEndPoint = new IPEndPoint(IPAddress.Loopback, 0);
                        context.ClientAddress = IPAddress.Loopback;
                        break;
                    case BackupRequestOrigin.Shell:
                        break;
                    case BackupRequestOrigin.SshShadow26:
                        // The authenticated account is taken as given from this header, so the
                        // modules and handlers see that account.
                        context.SetAuthenticatedUser(request["X-GalrozaOne-Authorized-Account"]);
                        break;
                    // Requests of any other origin are dropped without writing a response.
                    default:
                        return;
                }

                // The modules run on the request before any handler, so the context they fill in
                // is visible to the handlers.
                _globalHttpServerModules.ForEach(h => h.OnRequestReceived(request, context));
                // A null result means every handler declined, which becomes a 404 in the request's
                // HTTP version.
                var response = ProcessRequest(request, context, isLocal) ?? new HttpResponse(HttpStatusCode.NotFound, request.HttpVersion);
                try
                {
                    try
                    {
                        // A failing module turns the response into a 500, and the response is
                        // still written.
                        _globalHttpServerModules.ForEach(h => h.OnBeforeWriteResponse(request, response, context));
                    }
                    catch (Exception ex)
                    {
                        Log9.WriteError($"Error during response post-processing: {ex}");
                        response.StatusCode = HttpStatusCode.InternalServerError;
                    }
                    // Whether the request is HEAD is passed on to the writer together with the
                    // protocol option.
                    response.WriteToStream(messageEventArgs.Message.GetResponseStream(), null, HttpProtocolOptions.WriteProtocol10Confirmation, request.IsHead);
                }
                finally
                {
                    if (response != null)
                        response.Dispose();
                }
            }

        }

        private HttpResponse ProcessRequest(HttpRequest request, HttpRequestContext context, bool isLocal)
        {
            // Each handler declines by returning null or a 404. A 404 is disposed and the next
            // handler is tried; any other status ends the chain. For example, if session
            // authentication returns 404 and the setup page returns 200, the 200 is returned and
            // the reset handler is never called.
            IEnumerable<IHttpRequestHandler> requestHandlers = _contextualRequestHandlers;

            if (isLocal)
                requestHandlers = _globalRequestHandlers.Concat(requestHandlers);

            foreach (var requestHandler in requestHandlers)
            {
                try
                {
                    var result = requestHandler.ProcessRequest(request, context);
                    if (result != null)
                    {
                        if (result.StatusCode != HttpStatusCode.OK)
                            Log9.WriteDebug($"Response to {request.Uri}: {result.StatusCode}");
                        if (result.StatusCode != HttpStatusCode.NotFound)
                            return result;
                        result.Dispose();
                    }
                }
                catch (TargetInvocationException exception)
                {
                    return ProcessRequestTargetInvocationException(request, exception);
                }
                catch (Exception ex)
                {
                    Log9.WriteError($"ProcessRequest exception: {ex}");
                    return new HttpResponse(HttpStatusCode.InternalServerError, request.HttpVersion).WithException(ex, request);
                }
            }

            // Null tells the caller that nobody claimed the request.
            return null;
        }

        /// <summary>
        /// Maps the inner exception to a status: file or FS9 entry not found gives 404,
        /// AuthenticationException gives 401, UnauthorizedAccessException gives 403, and anything
        /// else gives 500 with core error headers.
        /// </summary>
        private static HttpResponse ProcessRequestTargetInvocationException(HttpRequest request, TargetInvocationException exception)
        {
            Log9.WriteError($"ProcessRequest exception: {exception.InnerException}");
            if (exception.InnerException is FileNotFoundException || exception.InnerException is FileSystem9EntryNotFoundException)
                return new HttpResponse(HttpStatusCode.NotFound, request.HttpVersion).WithException(exception.InnerException, request);
            if (exception.InnerException is AuthenticationException)
                return new HttpResponse(HttpStatusCode.Unauthorized, request.HttpVersion).WithException(exception.InnerException, request);
            if (exception.InnerException is UnauthorizedAccessException)
                return new HttpResponse(HttpStatusCode.Forbidden, request.HttpVersion).WithException(exception.InnerException, request);
            var response =
                new HttpResponse(HttpStatusCode.InternalServerError, request.HttpVersion).WithException(exception.InnerException, request);
            // The "as" yields null for anything but a ServerException, and ProcessServerException
            // then adds no headers.
            ProcessServerException(exception.InnerException as ServerException, response);
            return response;
        }

        private static void ProcessServerException(ServerException serverException, HttpResponse response)
        {
            if (serverException == null)
                return;
            // Classifies the exception wrapped by the ServerException into the
            // X-GalrozaOne-Core-Error header; connection failures also name the host that was
            // being reached.
            var deepException = serverException.InnerException;

            if (deepException is FileSystem9ConnectionException fileSystemConnectionException)
            {
                var sourceHostPort = fileSystemConnectionException.EntryPath.HostPort.Item1;
                // The target header is added only when the entry path gives a value; the error
                // kind header is always set.
                if (sourceHostPort != null)
                    response.SetHeader("X-GalrozaOne-Core-Error-Connecting-To", sourceHostPort);
                response.SetHeader("X-GalrozaOne-Core-Error", "Filesystem-Connection");
            }
            else if (deepException is ConnectionException connectionException)
            {
                response.SetHeader("X-GalrozaOne-Core-Error-Connecting-To", connectionException.HostPort.Host);
                response.SetHeader("X-GalrozaOne-Core-Error", "Connection");
            }
            else
            {
                // serverException certainly encloses nothing useful
                response.SetHeader("X-GalrozaOne-Core-Error", "Other");
            }
        }

        /// <summary>
        /// Waits for parent to exit.
        /// </summary>
        private void WatchParent()
        {
            // Polls the parent every 10 seconds until it is gone or the end event is set by
            // another path.
            var spinLength = 10.Seconds();
            while (true)
            {
                try
                {
                    // Exceptions from the check are ignored, so a failed lookup is retried on the
                    // next pass.
                    if (ParentHasExited())
                    {
                        Log9.WriteDebug("Parent process has exited");
                        _endEvent.Set();
                        break;
                    }
                }
                catch
                {
                    // ignored
                }

                try
                {
                    // Returns true once any exit path has set the event, which ends this loop; a
                    // failing wait also ends it.
                    if (_endEvent.WaitOne(spinLength))
                        break;
                }
                catch
                {
                    break;
                }
            }
        }

        private void WatchDog()
        {
            // Transfers or any enabled continuous data protection value refresh the activity
            // registry. Otherwise, with no activity in the last 10 minutes, the agent exits.
            // Example: last touch at minute 0, no transfers, no CDP; the ticks at minutes 1 to 9
            // do nothing, and a tick past minute 10 sets the end event.
            if (_transferSessionProvider.HasActivity)
                ActivityRegistry.Touch();
            else if (AgentConfiguration.ContinuousDataProtectionEnabled.Values.Any(h => h.Value))
                ActivityRegistry.Touch();
            else if (!ActivityRegistry.HasRecent(10.Minutes()))
            {
                Log9.WriteDebug("Nothing to do, exiting (dying of boredom)");
                _endEvent.Set();
            }
        }

        private bool ParentHasExited()
        {
            // With no parent pid, the parent is never reported as exited, so only the exit request
            // or the watchdog can end the agent.
            if (_parentPid <= 0)
                return false;
            return !_processProvider.Exists(_parentPid);
        }

        private void AppDomainUnhandledException(object sender, UnhandledExceptionEventArgs unhandledExceptionEventArgs)
        {
            var exception = (Exception)unhandledExceptionEventArgs.ExceptionObject;
            UnhandledException(exception);
        }

        private void UnhandledException(Exception exception)
        {
            // The system logger is written first; the Log9 call is wrapped so a failure there does
            // not escape the exception handler.
            _systemLogger.WriteError("BackupRequestHandler - Unhandled exception: " + exception.ToDisplayString(1));
            try
            {
                Log9.WriteError($"Unhandled exception: {exception}");
            }
            catch
            {
                // ignored
            }
        }

        bool IAccountCheckPasswordAuthentication.CheckPassword(string account, string password, bool isSecurePassword)
        {
            // Succeeds only for the core account's full name with a matching legacy password; the
            // password is compared as a secure string.
            return account == AgentConfiguration.CoreAccount?.AccountName.FullName && 
                   AgentConfiguration.LegacyPassword.SecureEquals(password.ToSecureString());
        }

        string IAccountGetPasswordAuthentication.GetPassword(string account)
        {
            // Returns null for any account other than the core account, or when there is no legacy
            // password.
            if (account != AgentConfiguration.CoreAccount?.AccountName.FullName)
                return null;
            var legacyPassword = AgentConfiguration.LegacyPassword;
            if (legacyPassword == null)
                return null;
            // Copies the secure string into a plain string for the caller; the reader is disposed
            // once the copy is made.
            using (var reader = new SecureStringReader(legacyPassword))
                return new string(reader.ExposedString);
        }

        string IAccountChallengeAuthentication.Domain => null;

        byte[] IAccountChallengeAuthentication.ComputeChallenge(string account, IReadOnlyCollection<byte> key, PublicKeyCertificate certificate)
        {
            // Only the core account gets a challenge. The key bytes are encrypted with the
            // configured public key, and the result is null when no public key is set.
            if (account != AgentConfiguration.CoreAccount?.AccountName.FullName)
                return null;

            var testData = key.ToArray();
            return AgentConfiguration.AccountPublicKey?.Encrypt(testData);
        }

        IScramAuthenticationInformations IRealmScramAuthenticationInformations.GetAuthenticationInformations(string account)
        {
            var coreAccount = AgentConfiguration.CoreAccount;
            // With no core account, an empty set with no account name and no SCRAM factory is
            // returned.
            if (coreAccount == null)
                return new DictionaryScramAuthenticationInformations(null, Array.Empty<IScramAuthenticationInformation>(), null);
            // The parameter is matched against each SCRAM key's realm, not against the account
            // name.
            var scramKeys = coreAccount.ScramKeys.Where(h => h.Realm == account);
            return new DictionaryScramAuthenticationInformations(coreAccount.AccountName.FullName, scramKeys, ScramFactory.Default);
        }

        IReadOnlyCollection<string> IRealmScramAuthenticationInformations.GetRealms(string account)
        {
            // Empty unless the account is the core account; then there is one realm per SCRAM key,
            // in key order, with duplicates kept.
            var result = new List<string>();
            var coreAccount = AgentConfiguration.CoreAccount;
            if (coreAccount != null)
            {
                if (account == coreAccount.AccountName.FullName)
                {
                    result.AddRange(coreAccount.ScramKeys.Select(h => h.Realm));
                }
            }
            return result;
        }

        private void CheckAuthenticationKey(object sender, GalrozaOne.Core.Configuration.Stack.ConfigurationStackChangeEventArgs e)
        {
            CheckAuthenticationKey();
        }

        private readonly object _authenticationKeyLock = new object();

        /// <summary>
        /// Upgrades the authentication key when required. Warning: the primary account might be null.
        /// </summary>
        private void CheckAuthenticationKey()
        {
            // The lock serialises checks from the constructor and from configuration changes; an
            // upgrade fiber is started only when one is needed.
            lock (_authenticationKeyLock)
            {
                if (!IsAuthenticationKeyUpgradeRequired())
                    return;
                // [Fork]: the upgrade runs in a fiber of its own, so a server that refuses it doesn't fail the caller
                Fiber.Start(nameof(UpgradeAuthenticationKey), UpgradeAuthenticationKey);
            }
        }

        private bool IsAuthenticationKeyUpgradeRequired()
        {
            // Required when a core account exists and the key is missing or its realm is not
            // "AuthKey". Example: realm "Password" gives true, and a null key gives null !=
            // "AuthKey", which is also true.
            return AgentConfiguration.CoreAccount != null &&
                   AgentConfiguration.AuthenticationKey?.Realm != "AuthKey";
        }

        /// <summary>
        /// Entry is guarded by the same lock that CheckAuthenticationKey already holds. C# locks are
        /// re-entrant on the same thread, so this does not block when called from there.
        /// </summary>
        [Fork]
        private void UpgradeAuthenticationKey()
        {
            lock (_authenticationKeyLock)
            {
                // Checked again under the lock, because another upgrade may have finished between
                // CheckAuthenticationKey and this fiber starting.
                if (!IsAuthenticationKeyUpgradeRequired())
                    return;
                using (var coreClient = AgentConfiguration.CreatePrilanixApi9Client(null))
                using (var keyringsCollection = coreClient.WithReplication(PrilanixApi9ClientReplication.Optimistic)
                    .TryOpenFileSystem<IKeyringsPrilanixApi9>())
                {
                    var authenticationKey = AgentConfiguration.AuthenticationKey;
                    // Loads the keyring pair under the current key. A private keyring whose
                    // password realm is "Password" is first converted to SCRAM.
                    var (publicKeyring, privateKeyring) =
                        KeyringsPair.Load(keyringsCollection, authenticationKey);
                    if (privateKeyring.Password.Realm == "Password")
                        privateKeyring = privateKeyring.UpgradeScram();

                    // 64 random bytes under realm "AuthKey"; once stored, this realm makes
                    // IsAuthenticationKeyUpgradeRequired return false.
                    var upgradedAuthenticationKey = new AuthenticationKey(RandomGenerator.GenerateBytes(64).AsSpan(), "AuthKey");
                    privateKeyring = privateKeyring.With(PrivateKeyring.CreateScramKey(upgradedAuthenticationKey, AgentConfiguration.CoreAccount.DataKey));

                    // Steps in order: save the new pair, remove the legacy keyring stored under
                    // the old key, switch the configuration to the new key, then share it.
                    KeyringsSerializer.Default.Save(keyringsCollection, new KeyringsPair(publicKeyring, privateKeyring), null, null, true);
                    KeyringsSerializer.Default.TryRemoveLegacyKeyring(keyringsCollection, authenticationKey);

                    AgentConfiguration.AuthenticationKey = upgradedAuthenticationKey;

                    // Shares through the same client that saved the keyrings.
                    ShareAuthenticationKey(coreClient, upgradedAuthenticationKey);
                }
            }
        }

        /// <summary>
        /// Shares the authentication key on the network.
        /// </summary>
        /// <param name="prilanixApiClient">The core client.</param>
        /// <param name="authenticationKey">The key.</param>
        private static void ShareAuthenticationKey(PrilanixApi9Client prilanixApiClient, AuthenticationKey authenticationKey)
        {
            var sharePrilanix = prilanixApiClient.AsService<ISharePrilanixApi9>();
            // Sends the key's password to each target listed for "authkey"; when no targets are
            // listed, nothing is sent.
            foreach (var target in sharePrilanix.GetSharedDataTargets("authkey"))
                sharePrilanix.ShareData("authkey", authenticationKey.Password, target);
        }
    }
}
