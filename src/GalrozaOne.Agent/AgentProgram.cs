/*
 * Starts the agent process and drives it through a fixed sequence of AgentStatus steps: it parses
 * arguments, sets up logging, configuration and the backup request handler, then blocks in the
 * handler's run loop on a socket messaging server. Crashes are routed to ProcessUtility.Dump with
 * the "agent" tag, whether they are caught in Main or reach the AppDomain handler. A
 * "diagnose-http" switch replaces the normal run with a one-off HTTPS probe that logs certificate
 * and response details. Resources opened with using in Main stay alive until the request handler
 * returns.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography.X509Certificates;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using GalrozaOne.Agent.Configuration;
using GalrozaOne.CommandLine;
using GalrozaOne.Core;
using GalrozaOne.Core.Backup9.Session;
using GalrozaOne.Core.Configuration.Stack;
using GalrozaOne.Core.Log;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Backup.Api.Objects;
using GalrozaOne.Http;
using GalrozaOne.Http.Audit;
using GalrozaOne.Log.File;
using GalrozaOne.Backup;
using GalrozaOne.Information.Platform;
using GalrozaOne.IO.Console;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.Process;
using GalrozaOne.IO.Terminal;
using GalrozaOne.Log;
using GalrozaOne.MetaAssembly;
using GalrozaOne.MetaAssembly.One;
using GalrozaOne.Memory;
using GalrozaOne.Reflection;
using GalrozaOne.Remoting;
using GalrozaOne.Server;
using GalrozaOne.Server.Client.Unified;
using GalrozaOne.Threading;
using GalrozaOne.Utility;
using GalrozaOne.Values;

internal sealed partial class AgentProgram
{
	private static void Main(string[] args)
	{
		AssemblyResolver.Setup(ResolveFlags.Setup);

		// When the relaunch check succeeds, Main returns before any status step is set or the
		// crash handler is installed; the exit code it yields is not used here.
		if (CoreCheck.Relaunch(out var exitCode))
			return;

		// the new domain will be saved if a crash occurs
		AgentStatus.Instance.SetStep(AgentStatusStep.Loading);

		// Installs a crash save folder for unhandled crashes
		AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;

		// Any exception thrown during startup or the run is dumped, and Main then returns normally
		// instead of rethrowing.
		try
		{
			// first parse arguments, because it could exit
			var argumentsParser = new ArgumentsParser();
			var parentPid = new LongParameter("parent-pid", "Parent PID (process id)", argumentsParser);
			var diagnoseHttp = new BoolParameter("diagnose-http", "Diagnose HTTP connection and exit", argumentsParser);
			argumentsParser.Parse(args);

			// In diagnose mode the agent only probes the server and exits, so no log writer,
			// factory or status steps beyond Loading are set up.
			if (diagnoseHttp.Value)
			{
				CheckServerConnection();
				return;
			}

			AgentStatus.Instance.SetStep(AgentStatusStep.Initializing);
			Log9Utility.WriteTitle("agent");
			// The using declarations here are disposed in reverse order when the try block ends,
			// so the agent log goes before the default log scope and the factory.
			using var factory = new OneFactory();
			using var defaultLog = Log9WriterScope.CreateDefault();
			MemoryWatcher.Start(new MemoryWatcherParameters(null, UnitsUtility.MiB(5), 0.2, UnitsUtility.MiB(20), UnitsUtility.mn(5)));
			AgentStatus.Instance.SetStep(AgentStatusStep.Loaded);
			AgentStatus.Instance.SetStep(AgentStatusStep.LoadingConfiguration);
			var bootConfiguration = factory.Get<AgentConfiguration>();
			var account = bootConfiguration.CoreAccount;
			Log9.WriteDebug($"Loaded account: {account}");
			AgentStatus.Instance.SetStep(AgentStatusStep.CheckingDataKey);
			bootConfiguration.CheckDataKey();
			AgentStatus.Instance.SetStep(AgentStatusStep.CreatingLogWriter);
			using var log = CreateLogWriter(factory);

			Log9.WriteDebug("Creating backup request handler...");
			AgentStatus.Instance.SetStep(AgentStatusStep.CreatingRequestHandler);
			var requestHandler = factory.Get<BackupRequestHandler>();
			// When the handler asks for it, the terminal attaches to the given process id, and
			// HandleTerminalEvent marks Ctrl+C events from it as ignored.
			requestHandler.SetConsoleParentRequest += (_, s) =>
			{
				ITerminal terminal = PlatformProvider.GetImplementation<ITerminal>();
				terminal.Attach(s.Pid);
				terminal.Control += HandleTerminalEvent;
			};

			AgentStatus.Instance.SetStep(AgentStatusStep.CheckingObfuscation);
			AppDomainUtility.CheckObfuscation(AppDomain.CurrentDomain);

			Log9.WriteDebug("Getting TransferSessionsProvider...");
			var sessionProvider = factory.Get<TransferSessionsProvider>();
			// Idle keep-alive is switched on before the continuous session below is opened from
			// this provider.
			sessionProvider.SendIdleKeepAlive = true;
			AgentStatus.Instance.SetStep(AgentStatusStep.LoadingAccount);
			var agentConfiguration = factory.Get<AgentConfiguration>();
			RunDumpUploader(agentConfiguration);
			AgentStatus.Instance.SetStep(AgentStatusStep.CheckingCDPSessions);
			// Continuous sessions left unfinished by an earlier run are checked before a new
			// continuous session is started.
			TransferSessionsProvider.CheckUnendedContinuousSessions(agentConfiguration.CoreAccount!, agentConfiguration.CoreAccountServerNodes, agentConfiguration.PrilanixClientParameters);
			using var continuous = sessionProvider.Continuous(agentConfiguration, agentConfiguration.PrilanixClientParameters);
			Log9.WriteDebug("Creating messaging server...");
			AgentStatus.Instance.SetStep(AgentStatusStep.CreatingMessagingServer);
			using var server = CreateMessagingServer();

			Log9.WriteDebug("Running request handler");
			AgentStatus.Instance.SetStep(AgentStatusStep.Running);
			// Without --parent-pid the value is null and 0 is passed; a given long is narrowed to
			// int.
			requestHandler.Run(server, (int)parentPid.Value.GetValueOrDefault());
		}
		catch (Exception e)
		{
			ProcessUtility.Dump(e, "agent");
		}
	}

	/// <summary>
	/// Creates the agent log.
	/// </summary>
	internal static Log9WriterScope CreateLogWriter(IOneFactory factory)
	{
		var configuration = factory.Get<AgentConfiguration>();
		var log = new PrilanixDataLog9Writer(configuration, configuration.PrilanixClientParameters)
			.WithQueue(diskQueueSize: configuration.DiskQueueSize)
			.WithoutLogRootRaw();
		var logFileWriter = new CsvLog9Writer { Enabled = configuration.LogFileEnabled };
		// Each configuration change re-reads LogFileEnabled, so the CSV file log can be turned on
		// or off without a restart; the registration is tied to logFileWriter as its owner.
		configuration.ChangeNotification.Add((_, _) => logFileWriter.Enabled = configuration.LogFileEnabled, owner: logFileWriter);
		return Log9WriterScope.Create(log, logFileWriter);
	}

	internal static void OnUnhandledException(object? sender, UnhandledExceptionEventArgs e)
	{
		// ExceptionObject need not be an Exception; in that case nothing is dumped.
		var exception = e.ExceptionObject as Exception;
		if (exception != null)
			ProcessUtility.Dump(exception, "agent");
	}

	internal static void HandleTerminalEvent(object? sender, TerminalEventArgs e)
	{
		if (e.Type == TerminalEventType.ControlC)
			e.IgnoreEvent = true;
	}

	/// <summary>
	/// Uploads the pending crash dumps.
	/// </summary>
	[Fork]
	internal static void RunDumpUploader(AgentBootConfiguration configuration)
	{
		var account = configuration.CoreAccount;
		// Without an account there is nothing to report dumps under, so the upload is skipped.
		if (account == null)
			return;

		using var prilanix = configuration.CreatePrilanixApi9Client(null, false);
		var logger = prilanix.AsService<IDataPrilanixApi9>();

		// For each pending crash and dump pair, a crash log entry carrying the dump under the
		// "dump" key is sent as a one-item batch tagged with the account name.
		ProcessUtility.PullDumps((crash, dump) =>
		{
			var log9Entry = CoreEvent9.Crash.GetLog9Entry((RawValue)crash).WithValue("dump", new RawValue(dump));
			logger.WriteData(log9Entry.ToSingleton(), account.AccountName);
		});
	}

	/// <summary>
	/// Creates the server the engine sends its requests through (local sockets, on the port its client connects to).
	/// </summary>
	internal static IMessagingServer CreateMessagingServer() => Messaging.CreateSocketServer();

	internal static void CheckServerConnection()
	{
		// the host probed is a setting, so that a run can point it at this machine
		var host = Environment.GetEnvironmentVariable("GALROZAONE_DIAGNOSE_HOST") ?? "key.vendor.example";
		// The callback logs the server certificate subject and TLS version, and accepts the
		// connection only when its chain builds and it matches the probed host.
		var parameters = HttpClientParameters.Default with
		{
			CertificateValidation = (_, xs, ssl) =>
			{
				Log9.Write($"Got server certificate: {xs.Subject}");
				Log9.Write($"TLS version: {ssl.SslProtocol}");
				using var certificate = new X509Certificate2(xs);
				using var chain = new X509Chain();
				return chain.Build(certificate) && certificate.MatchesHostname(host);
			}
		};
		using var client = new HttpClient(parameters);
		// Every client event is logged with its code, so a failed handshake or connection shows in
		// the log before any response.
		client.Event += (_, args) => Log9.Write($"HTTP event {args.Code}: {args.Message}");
		// The probe is a GET to /s9/api/level on the chosen host; only the status code is logged.
		using var request = new HttpRequest(new Uri($"https://{host}/s9/api/level"), "GET");
		using var response = client.SendRequest(request);
		Log9.Write($"Response={response.StatusCode}");
	}
}
