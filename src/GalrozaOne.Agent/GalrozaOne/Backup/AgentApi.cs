using System;
using System.Collections.Immutable;
using System.Linq;
using GalrozaOne.Activity;
using GalrozaOne.Agent.Configuration;
using GalrozaOne.Backup.Api;
using GalrozaOne.Backup.Api.Objects;
using GalrozaOne.Core.Backup9.Session;
using GalrozaOne.Core.Objects;
using GalrozaOne.Core.Objects.Network;
using GalrozaOne.Core.Scheduler;
using GalrozaOne.Information;
using GalrozaOne.Log;
using GalrozaOne.Serialization;
using GalrozaOne.Server;
using GalrozaOne.Server.Client.Http;
using GalrozaOne.Server.Objects;
using GalrozaOne.Utility;
using JetBrains.Annotations;

namespace GalrozaOne.Backup
{
    /// <summary>
    /// The agent API (/a9/*), answered for the engine: exit and console parent requests, which the request handler
    /// follows, the schedules, the client information, the sessions count and the agent status.
    /// </summary>
    public class AgentApi : IAgentApi
    {
        private readonly AgentConfiguration _configuration;
        private readonly IBackupScheduleProvider _backupScheduleProvider;
        private readonly TransferSessionsProvider _transferSessionsProvider;
        private readonly IAgentCoreApi9 _agentCoreApi;
        private readonly IProductInformationProvider _productInformationProvider;
        private DateTime? _lastScheduleStart;

        /// <summary>
        /// Raised when the engine asks the agent to exit.
        /// </summary>
        public event EventHandler ExitRequest;

        /// <summary>
        /// Raised when the engine tells the agent its console parent.
        /// </summary>
        public event EventHandler<SetConsoleParentEventArgs> SetConsoleParentRequest;

        [UsedImplicitly]
        public AgentApi(AgentConfiguration configuration, IBackupScheduleProvider backupScheduleProvider, TransferSessionsProvider transferSessionsProvider,
            IAgentCoreApi9 agentCoreApi, IProductInformationProvider productInformationProvider)
        {
            _configuration = configuration;
            _backupScheduleProvider = backupScheduleProvider;
            _transferSessionsProvider = transferSessionsProvider;
            _agentCoreApi = agentCoreApi;
            _productInformationProvider = productInformationProvider;
        }

        public void Exit() => ExitRequest?.Invoke(this, EventArgs.Empty);

        public void SetConsoleParent(int pid) => SetConsoleParentRequest?.Invoke(this, new SetConsoleParentEventArgs(pid));

        public bool AllowFirewall() => _configuration.AllowFirewall;

        /// <summary>
        /// The relay that remote users reach the agent through is the account's backup server (its first node, over
        /// HTTPS), polled by the engine at its /s9/remote namespace with the account's authentication key (SCRAM).
        /// </summary>
        public ReverseProxyInformation GetReverseProxy()
        {
            var coreAccount = _configuration.CoreAccount;
            var allow = _configuration.ReverseProxy;
            var serverNode = allow && coreAccount?.AuthenticationKey != null ? _configuration.CoreAccountServerNodes?.FirstOrDefault() : null;
            return new ReverseProxyInformation
            {
                Allow = allow,
                Host = serverNode == null ? null : PrilanixClient.GetTransportUri(new Uri($"{ServerDefinitions.Scheme}://{UriExtensions.JoinHostPort(serverNode.Host, serverNode.Port)}/")),
                Proxy = _configuration.LiteralProxy == null ? null : ImmutableArray.Create(_configuration.LiteralProxy),
                AccountName = coreAccount?.AccountName.FullName,
                LiteralCoreAuthenticationKey = serverNode == null ? null : coreAccount.AuthenticationKey.ToJsonString(),
                Namespace = serverNode == null ? null : "/s9/remote",
            };
        }

        public DateTime? GetNextBackupSchedule(DateTime? from = null) => _backupScheduleProvider.GetNextSchedule(out _, from);

        /// <summary>
        /// The start of the schedule whose window (start + duration) holds <paramref name="now"/>, if any.
        /// </summary>
        public DateTime? GetCurrentBackupSchedule(DateTime? now = null) => GetCurrentSchedule(now ?? Time.Now.DateTime, out _);

        private DateTime? GetCurrentSchedule(DateTime now, out BackupSchedule current)
        {
            current = null;
            DateTime? currentStart = null;
            foreach (var schedule in _backupScheduleProvider.EnumerateSchedules())
            {
                var start = schedule.GetNext(now - schedule.Duration);
                if (start <= now && (currentStart == null || start > currentStart))
                {
                    currentStart = start;
                    current = schedule;
                }
            }
            return currentStart;
        }

        public int GetSchedulerVersion() => _configuration.SchedulerVersion;

        /// <summary>
        /// Starts the backups of the schedule that applies now, once per schedule window; without an account, or
        /// outside any window, nothing starts.
        /// </summary>
        public void CheckBackupSchedule(DateTime startTime, bool noWait)
        {
            ActivityRegistry.Touch();
            if (!_configuration.IsAccountConfigured)
                return;
            var now = Time.Now.DateTime;
            var scheduleStart = GetCurrentSchedule(now, out var schedule);
            if (scheduleStart == null || schedule == null)
                return;
            // one run per schedule window, unless the caller breaks the previous one
            if (!noWait && _lastScheduleStart == scheduleStart)
                return;
            _lastScheduleStart = scheduleStart;
            Log9.Write($"Starting scheduled backup (schedule at {scheduleStart}, agent started at {startTime})");
            _agentCoreApi.StartBackups2(schedule.SelectionSets?.ToArray(), schedule.TargetsSet.ToArray(), scheduleStart, scheduleStart + schedule.Duration,
                shutdown: schedule.Shutdown);
        }

        public DateTime? GetNextUpdateSchedule(DateTime? from = null)
        {
            var start = from ?? Time.Now.DateTime;
            return _configuration.UpdateSchedules.SelectMany(s => s.Schedules).Select(s => (DateTime?)s.GetNext(start)).Min();
        }

        public void CheckUpdateSchedule() => ActivityRegistry.Touch();

        public PrilanixClientInformation GetPrilanixClientInformation()
        {
            var coreAccount = _configuration.CoreAccount;
            var serverNodes = _configuration.CoreAccountServerNodes;
            return new PrilanixClientInformation
            {
                AccountName = coreAccount?.AccountName,
                DisplayAccountName = coreAccount?.AccountName.FullName,
                ServerNodes = serverNodes == null ? ImmutableArray<ServerNode>.Empty : serverNodes.ToImmutableArray(),
                ServerStatus = ImmutableArray<PrilanixServerStatus>.Empty,
                Proxy = _configuration.LiteralProxy == null ? Array.Empty<string>() : new[] { _configuration.LiteralProxy },
                AllowInvalidCertificate = _configuration.AllowInvalidCertificate,
                PrivateKeyCredential = coreAccount?.PrivateKeyCredential,
                CoreAuthenticationKey = coreAccount?.CoreAuthenticationKey,
                Agent = new ClientInformation(_productInformationProvider.ProductInformation),
                AgentCores = Environment.ProcessorCount,
                CanUnconfigureAccount = _configuration.IsAccountConfigured,
            };
        }

        public SessionsCount GetSessionsCount()
        {
            var informations = _transferSessionsProvider.Informations;
            return new SessionsCount
            {
                BackupsCount = informations.Count(i => i.Type is TransferSessionType.ScheduledBackup or TransferSessionType.ManualBackup or TransferSessionType.ContinuousDataProtection),
                RestoreCount = informations.Count(i => i.Type is TransferSessionType.AgentRestore or TransferSessionType.ConsoleRestore),
            };
        }

        /// <summary>
        /// A lock held by the engine keeps the agent busy, so it does not exit while the lock lives.
        /// </summary>
        public void KeepLockAlive(LockOrigin @lock) => ActivityRegistry.Touch();

        public void Log(Log9Entry[] entries)
        {
            foreach (var entry in entries)
                Log9.Write(entry);
        }

        public ServiceStatus? GetStatus()
        {
            var coreAccount = _configuration.CoreAccount;
            return new ServiceStatus
            {
                AccountName = coreAccount?.AccountName,
                DisplayAccountName = coreAccount?.AccountName.FullName,
                AccountAuthenticated = coreAccount != null,
                AgentVersion = _productInformationProvider.ProductInformation.Version,
                AgentStatusStep = AgentStatus.Instance.Step,
            };
        }
    }
}
