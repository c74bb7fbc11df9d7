using System;
using System.Collections.Immutable;
using GalrozaOne.Annotations;
using GalrozaOne.Backup.Api.Objects;
using GalrozaOne.Core.Objects;
using GalrozaOne.MrAdvice.Annotation;
using GalrozaOne.Security.Credentials.Universal;
using GalrozaOne.Server.Client.Http;
using GalrozaOne.Server.Objects;
using System.Security.Claims;
using GalrozaOne.Log;

namespace GalrozaOne.Backup;

/// <summary>
/// Agent API
/// </summary>
[DynamicHandle]
public interface IAgentApi
{
    /// <summary>
    /// Exits this instance.
    /// </summary>
    [WebInvoke(UriTemplate = "/a9/agent/exit", Method = "POST")]
    void Exit();

    /// <summary>
    /// Informs this agent of its console parent
    /// </summary>
    /// <param name="pid">The pid.</param>
    [WebInvoke(UriTemplate = "/a9/agent/parent?pid={pid}", Method = "POST")]
    void SetConsoleParent(int pid);

    /// <summary>
    /// Allows the firewall?
    /// </summary>
    /// <returns></returns>
    [WebGet(UriTemplate = "/a9/configuration/allow-firewall")]
    bool AllowFirewall();

    /// <summary>
    /// Gets the reverse proxy information.
    /// </summary>
    /// <returns></returns>
    [WebGet(UriTemplate = "/a9/configuration/reverse-proxy")]
    ReverseProxyInformation GetReverseProxy();

    /// <summary>
    /// Gets the backup schedule after a given point.
    ///  if from is null, now is returned will return current schedule
    /// </summary>
    [WebGet(UriTemplate = "/a9/schedule/next?from={from}")]
    DateTime? GetNextBackupSchedule(DateTime? from = null);

    /// <summary>
    /// Gets the backup schedule that applies now.
    /// </summary>
    [WebGet(UriTemplate = "/a9/schedule/current?now={now}")]
    DateTime? GetCurrentBackupSchedule(DateTime? now = null);

    /// <summary>
    /// Gets the backup schedule version.
    /// </summary>
    [WebGet(UriTemplate = "/a9/schedule/version")]
    int GetSchedulerVersion();

    /// <summary>
    /// Triggers a check for a schedule.
    /// </summary>
    /// <param name="startTime">The time agent was started (or restarted) and, if before the backup time, will backup a few minutes later.</param>
    /// <param name="noWait">if set to <c>true</c> do not wait next schedule (breaking the previous one) is atm errors are reported and retry</param>
    [WebInvoke(UriTemplate = "/a9/schedule/check?no-wait={noWait}", Method = "PUT")]
    void CheckBackupSchedule(DateTime startTime, bool noWait);

    /// <summary>
    /// Gets the next update schedule after a given point.
    ///  if from is null, now is returned will return current schedule
    /// </summary>
    [WebGet(UriTemplate = "/a9/update/next?from={from}")]
    DateTime? GetNextUpdateSchedule(DateTime? from = null);

    /// <summary>
    /// Triggers a check for update schedule.
    /// </summary>
    [WebInvoke(UriTemplate = "/a9/update/check", Method = "PUT")]
    void CheckUpdateSchedule();

    /// <summary>
    /// Gets the client information.
    /// </summary>
    /// <returns></returns>
    [WebGet(UriTemplate = "/a9/information")]
    PrilanixClientInformation GetPrilanixClientInformation();

    /// <summary>
    ///  Gets the current sessions count for each session type (backup / restore)
    /// </summary>
    [WebGet(UriTemplate = "/a9/sessions/count")]
    SessionsCount GetSessionsCount();

    /// <summary>
    /// Keeps a lock alive.
    /// </summary>
    /// <param name="lock">The lock.</param>
    [WebInvoke(UriTemplate = "/a9/lock?lock={lock}", Method = "PUT")]
    void KeepLockAlive(LockOrigin @lock);

    /// <summary>
    /// Receives a batch of log entries in one PUT; the attribute names plain text as the preferred
    /// MIME type for this call rather than the default format.
    /// </summary>
    [WebInvoke(UriTemplate = "/a9/log", Method = "PUT"), PreferredMimeType("text/plain")]
    void Log(Log9Entry[] entries);

    /// <summary>
    /// Gets the agent status.
    /// </summary>
    /// <returns></returns>
    [WebGet(UriTemplate = "/a9/status")]
    public ServiceStatus? GetStatus();
}

/// <summary>
/// Stored in one byte, so every value must stay within 0 to 255.
/// </summary>
public enum BackupRequestOrigin : byte
{
    /// <summary>
    /// Values are spaced out and grouped by tens, so new origins can be slotted near related ones;
    /// the numbers themselves are what gets stored or sent, so existing values must not be
    /// renumbered.
    /// </summary>
    Internal = 10,
    /// <summary>
    /// A process attached to the agent's console (local).
    /// </summary>
    Attach = 11,
    /// <summary>
    /// The local console.
    /// </summary>
    LocalConsole = 20,
    /// <summary>
    /// Localhost and Public share the twenties, which keeps the two direct-connection origins next
    /// to each other.
    /// </summary>
    Localhost = 21,
    Public = 22,
    ReverseProxy = 30,
    /// <summary>
    /// A shell session.
    /// </summary>
    Shell = 40,
    /// <summary>
    /// An SSH shadow session; the authenticated user comes from the request header.
    /// </summary>
    SshShadow26 = 41
}
