/*
 * Runs the agent program in a separate, isolated process, the way the engine starts it, and drives
 * it with raw HTTP requests over its fixed messaging port, each preceded by an origin byte. Every
 * test gets a fresh home folder; most start a backup server process holding a customer account,
 * write Agent.conf pointing at it, set the agent up with that account, and then call the core API.
 * The checks look at the answers, at files the server keeps under home/server, or at restored
 * output. Send returns null while nothing listens, which StartAgent uses for polling. Dispose
 * kills the agent, stops the server and deletes the home folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using GalrozaOne.Core.Log;
using GalrozaOne.Core.Objects;
using GalrozaOne.Core.Objects.Network;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Core.Security.Keyrings;
using GalrozaOne.Log;
using GalrozaOne.Reflection;
using GalrozaOne.Security.Certificates;
using GalrozaOne.Security.Secret;
using GalrozaOne.Server;
using GalrozaOne.Server.Client;
using GalrozaOne.Server.Client.Http;
using GalrozaOne.Server.Client.Unified;
using GalrozaOne.Server.Objects;
using Xunit;

namespace GalrozaOne.Tests.Programs;

/// <summary>The agent listens on the engine's fixed messaging port (6318): these tests run alone.</summary>
[CollectionDefinition(nameof(AgentTests), DisableParallelization = true)]
public class AgentCollection;

/// <summary>
/// Joining this collection keeps these tests from running at the same time as each other on port
/// 6318.
/// </summary>
[Collection(nameof(AgentTests))]
public class AgentTests : IDisposable
{
    /// <summary>
    /// xunit makes a new instance for each test, so each test gets its own HOME, configuration,
    /// temp and server data folders.
    /// </summary>
    private readonly string home = Directory.CreateTempSubdirectory("galroza-agent-").FullName;
    /// <summary>
    /// Set only by tests that start a server; Dispose tolerates null here and for the agent.
    /// </summary>
    private StandInProcess? server;
    private Process? agent;

    public void Dispose()
    {
        // Kill(true) also ends any processes started under the agent's process, then the wait lets
        // it exit before its folder is deleted.
        agent?.Kill(true);
        agent?.WaitForExit();
        server?.Dispose();
        Directory.Delete(home, true);
    }

    /// <summary>Starts the agent as the engine does (dotnet GalrozaOne.Agent.dll --parent-pid=N), apart.</summary>
    private void StartAgent(string agentConf = "")
    {
        // Agent.conf is written even when agentConf is empty, so the agent then starts with no
        // server or account configured.
        Directory.CreateDirectory(Path.Combine(home, "config", "galroza.one"));
        File.WriteAllText(Path.Combine(home, "config", "galroza.one", "Agent.conf"), agentConf);
        // The test passes its own process id as the parent, as the engine passes its own.
        var startInfo = ProgramTestHelpers.IsolatedStartInfo("GalrozaOne.Agent", home, $"--parent-pid={Environment.ProcessId}");
        agent = Process.Start(startInfo)!;
        // Standard output is redirected by IsolatedStartInfo; reading it asynchronously with no
        // handler keeps the pipe drained.
        agent.BeginOutputReadLine();
        // Polls the status up to 240 times, 500 ms apart (about two minutes), until Send stops
        // returning null; a timeout does not fail here, so a later assertion reports it.
        for (var attempt = 0; attempt < 240 && Send(11, "GET", "/a9/status") == null; attempt++)
            Thread.Sleep(500);
    }

    /// <summary>A request as the engine sends it: the origin byte, then the HTTP request; null while nothing listens.</summary>
    internal static string? Send(byte origin, string method, string path, string? form = null, string contentType = "application/x-www-form-urlencoded", string headers = "")
    {
        try
        {
            // Each call opens a new connection; a refused connection throws SocketException, which
            // becomes null below.
            using var client = new TcpClient("127.0.0.1", 6318);
            using var stream = client.GetStream();
            // The origin byte is written before any HTTP text.
            stream.WriteByte(origin);
            // A null form sends no body and no content headers; an empty form "" still sends
            // Content-Length: 0.
            var body = Encoding.UTF8.GetBytes(form ?? "");
            // Callers' headers must end with \r\n, since they sit directly before the optional
            // content headers and the blank line; Content-Length counts the body's UTF-8 bytes.
            stream.Write(Encoding.ASCII.GetBytes($"{method} {path} HTTP/1.1\r\nHost: 127.0.0.1\r\n{headers}" +
                                                 (form == null ? "" : $"Content-Type: {contentType}\r\nContent-Length: {body.Length}\r\n") + "\r\n"));
            stream.Write(body);
            // ReadToEnd returns only once the agent closes the connection, so the result is the
            // whole raw response: status line, headers, blank line and body.
            return new StreamReader(stream).ReadToEnd();
        }
        catch (SocketException)
        {
            // Nothing listens on the port yet; callers poll on this null.
            return null;
        }
    }

    /// <summary>The backup-server stand-in, with a customer account that its reseller created (keyrings included).</summary>
    private string StartServerWithCustomer()
    {
        // The server keeps its data under home/server, which tests read directly, and holds the
        // reseller account reseller:secret.
        server = new StandInProcess("GalrozaOne.Stubs.BackupServer", "Backup server stand-in listening", "--data", Path.Combine(home, "server"), "--account", "reseller:secret");
        // The reseller creates reseller-customer with password pw; this client accepts invalid
        // certificates.
        ProgramTestHelpers.CreateCustomer(server.Port, new PrilanixClientParameters { AllowInvalidCertificate = true });
        // Returned as Agent.conf text: the server's address with its port, and invalid
        // certificates allowed for the agent too.
        return $"Configuration.Servers=127.0.0.1:{server.Port}\nNetwork.AllowInvalidCertificate=true\n";
    }

    [Fact]
    public void TheAgentStartedAsTheEngineStartsItAnswersItsStatusWithNoAccount()
    {
        // Empty Agent.conf, so the status must show the agent running without an authenticated
        // account.
        StartAgent();
        var status = Send(11, "GET", "/a9/status");
        Assert.StartsWith("HTTP/1.1 200", status);
        Assert.Contains("\"AgentStatusStep\":\"Running\"", status);
        Assert.Contains("\"AccountAuthenticated\":false", status);
    }

    [Fact]
    public void SetupWithANewAccountOnTheBackupServerConfiguresTheAgent()
    {
        StartAgent(StartServerWithCustomer());
        // The form sends reseller>customer URL-encoded; the configuration then names the account
        // reseller-customer.
        var page = Send(20, "POST", "/setup", "username=reseller%3Ecustomer&password=pw");
        Assert.Contains("class=\"success-msg\"", page);
        Assert.Contains("\"AccountAuthenticated\":true", Send(11, "GET", "/a9/status"));
        var conf = Path.Combine(home, "config", "galroza.one", "Agent.conf");
        Assert.Contains("Account: reseller-customer", File.ReadAllText(conf));
        // then the agent upgrades the account's password to a key of its own, saved in the account's keyrings
        for (var attempt = 0; attempt < 60 && !File.ReadAllText(conf).Contains("ProtectedAuthKey"); attempt++)
            Thread.Sleep(500);
        // The polling above never fails on its own; this check on the server's private keyring
        // file is what proves the agent stored its key there.
        Assert.Contains("\"AuthKey\"", File.ReadAllText(Path.Combine(home, "server", "accounts", "reseller-customer", "keyrings", "keyring-private[PSco].json")));
    }

    [Fact]
    public void SetupWithAnEmptyAccountNameIsRefused()
    {
        StartAgent(StartServerWithCustomer());
        // Only the account name is empty; the password is the valid one.
        var page = Send(20, "POST", "/setup", "username=&password=pw");
        Assert.Contains("class=\"error-msg\"", page);
        // The setup form is sent back again, and the agent stays without an account.
        Assert.Contains("<form method=\"post\" class=\"\">", page);
        Assert.Contains("\"AccountAuthenticated\":false", Send(11, "GET", "/a9/status"));
    }

    [Fact]
    public void ABackupOfASmallFolderThroughTheCoreApiIsRestored()
    {
        StartAgent(StartServerWithCustomer());
        Send(20, "POST", "/setup", "username=reseller%3Ecustomer&password=pw");
        // Creates home/src/sub and takes home/src as the source, so the tree is src/a.txt and
        // src/sub/b.bin.
        var source = Directory.CreateDirectory(Path.Combine(home, "src", "sub")).Parent!.FullName;
        File.WriteAllText(Path.Combine(source, "a.txt"), "hello galroza");
        // Random content of 200 000 bytes, so the byte comparison after restore can only pass if
        // the data made the round trip.
        File.WriteAllBytes(Path.Combine(source, "sub", "b.bin"), RandomNumberGenerator.GetBytes(200_000));
        Directory.CreateDirectory(Path.Combine(home, "restored"));
        // Every entry under home gets the same mode, so the agent, run as nobody when the test
        // runs as root, can read the source and write the restore folder.
        foreach (var path in Directory.GetFileSystemEntries(home, "*", SearchOption.AllDirectories))
            File.SetUnixFileMode(path, (UnixFileMode)0x1FF);
        // an SSH shadow session's requests (the engine names the account): local paths as the parts of their entry path
        var authorization = "X-GalrozaOne-Authorized-Account: reseller-customer\r\n";
        // The local path is appended to localhost/file: for a source /tmp/x/src this gives
        // localhost/file/tmp/x/src.
        var parts = "localhost/file" + source;
        // include=[""] and exclude=[], URL-encoded, select the whole folder; 201 means the
        // selection was created.
        Assert.StartsWith("HTTP/1.1 201", Send(41, "PUT", $"/c9/file/selection/{parts}?include=%5B%22%22%5D&exclude=%5B%5D", headers: authorization));
        // a selected path that does not exist does not stop the backup of the folder beside it
        Send(41, "PUT", $"/c9/file/selection/localhost/file{home}/no-such-folder?include=%5B%22%22%5D&exclude=%5B%5D", headers: authorization);
        // a local folder lists its children
        Assert.Contains("\"a.txt\"", Send(41, "GET", $"/c9/file/local/{parts}/children", headers: authorization));
        // Starts a backup of the selection set named by the empty string and waits until it has
        // run.
        WaitForSession(Send(41, "POST", "/c9/session/backups?selection-sets=%5B%22%22%5D", headers: authorization)!, authorization);
        // Each '/' becomes a JSON string boundary, so localhost/file/tmp/x/src turns into
        // ["localhost","file","tmp","x","src"] inside Include.
        var selection = $"{{\"Include\":[[\"{parts.Replace("/", "\",\"")}\"]],\"Exclude\":[]}}";
        // The restore goes into home/restored, and the checks below expect the restored tree under
        // restored/src.
        WaitForSession(Send(41, "POST", $"/c9/session/restore?location={Uri.EscapeDataString(Path.Combine(home, "restored"))}", selection, "application/json", authorization)!, authorization);
        Assert.Equal("hello galroza", File.ReadAllText(Path.Combine(home, "restored", "src", "a.txt")));
        // The random file must come back byte for byte.
        Assert.Equal(File.ReadAllBytes(Path.Combine(source, "sub", "b.bin")), File.ReadAllBytes(Path.Combine(home, "restored", "src", "sub", "b.bin")));
    }

    [Fact]
    public void AScheduleDueNowMakesTheAgentBackUpToItsOnlineTarget()
    {
        StartAgent(StartServerWithCustomer());
        Send(20, "POST", "/setup", "username=reseller%3Ecustomer&password=pw");
        // One 300 000-byte random file; only the folder's mode is changed.
        var source = Directory.CreateDirectory(Path.Combine(home, "src")).FullName;
        File.WriteAllBytes(Path.Combine(source, "c.bin"), RandomNumberGenerator.GetBytes(300_000));
        File.SetUnixFileMode(source, (UnixFileMode)0x1FF);
        var authorization = "X-GalrozaOne-Authorized-Account: reseller-customer\r\n";
        Assert.StartsWith("HTTP/1.1 201", Send(41, "PUT", $"/c9/file/selection/localhost/file{source}?include=%5B%22%22%5D&exclude=%5B%5D", headers: authorization));
        // the selection lists its entries, a default exclusion that is missing (the trash folder) too
        Assert.Contains("\"Trash\"", Send(41, "GET", "/c9/selection", headers: authorization));
        // a schedule names the online storage unit by its path; saving the unit as a target (no random delay) renames it
        var now = DateTime.Now;
        // A weekly schedule starting today at the current hour and lasting two hours, so the
        // present moment falls inside its window.
        var schedule = $"[{{\"SelectionSets\":[\"\"],\"StartDay\":\"{now.DayOfWeek}\",\"StartHour\":{now.Hour},\"DurationHours\":2,\"TargetsSet\":[\"prilanix://localhost:{server!.Port}/storage\"]}}]";
        Assert.StartsWith("HTTP/1.1 201", Send(41, "PUT", "/c9/configuration/schedules", schedule, "application/json", authorization));
        // The storage unit's path has the server's address with its port, then prilanix, then
        // storage.
        var target = $"{{\"StorageUnit\":{{\"Path\":[\"localhost:{server.Port}\",\"prilanix\",\"storage\"]}},\"RandomDelay\":0}}";
        Assert.StartsWith("HTTP/1.1 201", Send(41, "PUT", "/c9/configuration/target", target, "application/json", authorization));
        // This hour's start has passed, so the next one is a week later: at 14:20 on day D, it
        // must read D+7 at T14:00:00.
        Assert.Contains($"{now.AddDays(7):yyyy-MM-dd}T{now:HH}:00:00", Send(11, "GET", "/a9/schedule/next"));
        // the engine has the agent check the schedule window it reached
        Assert.StartsWith("HTTP/1.1 201", Send(11, "PUT", "/a9/schedule/check?no-wait=true", $"\"{now:yyyy-MM-ddTHH}:00:00\"", "application/json"));
        // There is no response to parse, so the session is matched by the text "ScheduledBackup"
        // in the session list.
        WaitForSession("", authorization, "\"ScheduledBackup\"");
        var fragments = Path.Combine(home, "server", "accounts", "reseller-customer", "storage", "fragments");
        // A stored file of at least 300 000 bytes shows that the random file's data reached the
        // server's storage.
        Assert.Contains(Directory.GetFiles(fragments, "*", SearchOption.AllDirectories), f => new FileInfo(f).Length >= 300_000);
        // each transferred entry is logged as such, with no exception (the agent sends its data lines every 10 s)
        var dataLog = Path.Combine(fragments, "..", "..", "data.log");
        for (var attempt = 0; attempt < 60 && !File.Exists(dataLog); attempt++)
            Thread.Sleep(500);
        Assert.DoesNotContain("exception", File.ReadAllText(dataLog));
    }

    [Fact]
    public void TheCoreApiAnswersItsInformationAndSettingsCalls()
    {
        // An update server process serves home/updates; the version file under its backup folder
        // announces 99.1.17500.3.
        using var updates = new StandInProcess("GalrozaOne.Stubs.UpdateServer", "Update server on", "--root", Directory.CreateDirectory(Path.Combine(home, "updates", "backup")).Parent!.FullName);
        File.WriteAllText(Path.Combine(home, "updates", "backup", "version"), "99.1.17500.3\n");
        // Branding.DownloadServerRoot points the agent's version lookups at that server.
        StartAgent(StartServerWithCustomer() + $"Branding.DownloadServerRoot=http://127.0.0.1:{updates.Port}/\n");
        Send(20, "POST", "/setup", "username=reseller%3Ecustomer&password=pw");
        var authorization = "X-GalrozaOne-Authorized-Account: reseller-customer\r\n";
        // the certificate that credentials are encrypted with
        Assert.Contains("MII", Send(41, "GET", "/c9/information/session/certificate", headers: authorization));
        // no internet here: the status is computed, not dropped
        Assert.StartsWith("HTTP/1.1 200", Send(41, "GET", "/c9/information/network", headers: authorization));
        // path filters of the agent's own configuration (no edit set)
        Assert.StartsWith("HTTP/1.1 20", Send(41, "PUT", $"/c9/configuration/filters/localhost/file{home}", "{\"Exclusion\":[\"*.tmp\"]}", "application/json", authorization));
        // the account's allowed space, set in its strategy configuration on the backup server, read back with its origin, then deleted
        var space = "/c9/strategy/reseller-customer/allowed-space";
        // The allowed space is sent as the JSON number 5000000.
        Assert.StartsWith("HTTP/1.1 20", Send(41, "PUT", space, "5000000", "application/json", authorization));
        Assert.Contains("\"FromStrategy\":5000000", Send(41, "GET", space, headers: authorization));
        Assert.StartsWith("HTTP/1.1 20", Send(41, "DELETE", space, headers: authorization));
        // After the delete, the strategy no longer sets a value.
        Assert.Contains("\"FromStrategy\":null", Send(41, "GET", space, headers: authorization));
        // the versions that the download server offers
        Assert.Contains("99.1.17500.3", Send(41, "GET", "/c9/information/online/version", headers: authorization));
        // Both the online version call and the agent versions call must report the version the
        // update server offers.
        Assert.Contains("99.1.17500.3", Send(41, "GET", "/c9/agent/versions", headers: authorization));
        Assert.StartsWith("HTTP/1.1 200", Send(41, "GET", "/c9/information/product", headers: authorization));
    }

    [Fact]
    public void RetentionSetForAPathIsWrittenToTheAgentsConfiguration()
    {
        StartAgent(StartServerWithCustomer());
        Send(20, "POST", "/setup", "username=reseller%3Ecustomer&password=pw");
        var authorization = "X-GalrozaOne-Authorized-Account: reseller-customer\r\n";
        // AfterHours 72 is written as "remove after 3 days keep none": 72 / 24 = 3 days.
        Assert.StartsWith("HTTP/1.1 20", Send(41, "PUT", $"/c9/configuration/retention/localhost/file{home}", "[{\"AfterHours\":72}]", "application/json", authorization));
        Assert.Contains("remove after 3 days keep none", File.ReadAllText(Path.Combine(home, "config", "galroza.one", "Agent.conf")));
    }

    [Fact]
    public void TheAgentsConfigurationIsMirroredWithItsFileInTheAccountsKeyrings()
    {
        // the stand-in holds the customer as the server holds an account made with a password (keyrings included)
        server = new StandInProcess("GalrozaOne.Stubs.BackupServer", "Backup server stand-in listening", "--data", Path.Combine(home, "server"), "--account", "reseller-customer:pw");
        StartAgent($"Configuration.Servers=127.0.0.1:{server.Port}\nNetwork.AllowInvalidCertificate=true\n");
        Assert.Contains("class=\"success-msg\"", Send(20, "POST", "/setup", "username=reseller%3Ecustomer&password=pw"));
        var authorization = "X-GalrozaOne-Authorized-Account: reseller-customer\r\n";
        // The report setting is written both locally and to the account's file on the server.
        var report = "{\"EmailTo\":[\"local@example.org\"],\"SendSessionReport\":true}";
        Assert.StartsWith("HTTP/1.1 201", Send(41, "PUT", "/c9/configuration/report/transfer", report, "application/json", authorization));
        // BackupAgent[PS].conf in the account's keyrings folder holds the server-side copy of the
        // configuration.
        var remote = Path.Combine(home, "server", "accounts", "reseller-customer", "keyrings", "BackupAgent[PS].conf");
        Assert.Contains("Report.EmailTransferReportsTo: local@example.org", File.ReadAllText(remote));
        // a change made there reaches the agent when it reloads its configuration
        File.WriteAllText(remote, File.ReadAllText(remote).Replace("local@", "server@"));
        Assert.StartsWith("HTTP/1.1 201", Send(41, "PUT", "/c9/configuration/reload", headers: authorization));
        // The edited address must show in the agent's answer, so the reload read the server's
        // copy.
        Assert.Contains("server@example.org", Send(41, "GET", "/c9/configuration/report/transfer", headers: authorization));
    }

    [Fact]
    public void AFileTheAgentMayNotReadIsCountedAsAnErroneousEntryAndEndsItsBackupAtErrorLevel()
    {
        StartAgent(StartServerWithCustomer());
        Send(20, "POST", "/setup", "username=reseller%3Ecustomer&password=pw");
        var source = Directory.CreateDirectory(Path.Combine(home, "src")).FullName;
        File.WriteAllText(Path.Combine(source, "a.txt"), "readable");
        File.WriteAllText(Path.Combine(source, "b.txt"), "root's own");
        File.SetUnixFileMode(source, (UnixFileMode)0x1FF);
        File.SetUnixFileMode(Path.Combine(source, "a.txt"), (UnixFileMode)0x1FF);
        // b.txt is the test's own (root), mode 600: the agent, as nobody, may not read it
        File.SetUnixFileMode(Path.Combine(source, "b.txt"), UnixFileMode.UserRead | UnixFileMode.UserWrite);
        var authorization = "X-GalrozaOne-Authorized-Account: reseller-customer\r\n";
        Assert.StartsWith("HTTP/1.1 201", Send(41, "PUT", $"/c9/file/selection/localhost/file{source}?include=%5B%22%22%5D&exclude=%5B%5D", headers: authorization));
        // The returned session id selects this session's lines in data.log.
        var session = WaitForSession(Send(41, "POST", "/c9/session/backups?selection-sets=%5B%22%22%5D", headers: authorization)!, authorization);
        // the session's lines, as the agent sends them to the backup server (every 10 s): its metrics, then its end
        var dataLog = Path.Combine(home, "server", "accounts", "reseller-customer", "data.log");
        Log9Entry[] entries = [];
        // Polls up to 120 times, 500 ms apart, rereading data.log and keeping only lines holding
        // the session id as a whole space-separated word, until an assessment-end entry appears.
        for (var attempt = 0; attempt < 120 && !entries.Any(e => e.IsSameOrDescendantOf(CoreEvent9.TransferAssessmentEnd)); attempt++, Thread.Sleep(500))
            entries = File.Exists(dataLog) ? File.ReadAllLines(dataLog).Where(l => l.Split(' ').Contains(session)).Select(Log9Entry.FromString).ToArray() : [];
        // Single requires exactly one backup metrics entry among the session's lines.
        var metrics = TransferSessionMetrics.Create(entries.Single(e => e.Event == CoreEvent9.TransferAssessmentMetricsBackup));
        // Only b.txt fails, so the count of erroneous entries is exactly 1.
        Assert.Equal(1, metrics.ErroneousProcessedEntriesCountValue);
        // a.txt is backed up; the folder is counted too when it is done before its child's failure
        Assert.InRange(metrics.ProcessedEntriesCountsValue![Event9Transfer.New], 1, 2);
        var end = entries.Single(e => e.IsSameOrDescendantOf(CoreEvent9.TransferAssessmentEnd));
        Assert.Equal(CoreEvent9.TransferAssessmentEndBackupFinished, end.Event);
        // The backup still finishes, but its end entry carries Error level.
        Assert.Equal(Log9Level.Error, end.Level);
    }

    [Fact]
    public void AFileDeletedAtTheSourceIsRemovedFromTheTargetByTheNextBackup()
    {
        StartAgent(StartServerWithCustomer());
        Send(20, "POST", "/setup", "username=reseller%3Ecustomer&password=pw");
        var source = Directory.CreateDirectory(Path.Combine(home, "src")).FullName;
        File.WriteAllText(Path.Combine(source, "a.txt"), "deleted later");
        File.WriteAllText(Path.Combine(source, "b.txt"), "kept");
        Directory.CreateDirectory(Path.Combine(home, "restored"));
        foreach (var path in Directory.GetFileSystemEntries(home, "*", SearchOption.AllDirectories))
            File.SetUnixFileMode(path, (UnixFileMode)0x1FF);
        var authorization = "X-GalrozaOne-Authorized-Account: reseller-customer\r\n";
        var parts = "localhost/file" + source;
        Assert.StartsWith("HTTP/1.1 201", Send(41, "PUT", $"/c9/file/selection/{parts}?include=%5B%22%22%5D&exclude=%5B%5D", headers: authorization));
        // The first backup stores both files; a.txt is then deleted at the source before a second
        // backup.
        WaitForSession(Send(41, "POST", "/c9/session/backups?selection-sets=%5B%22%22%5D", headers: authorization)!, authorization);
        File.Delete(Path.Combine(source, "a.txt"));
        WaitForSession(Send(41, "POST", "/c9/session/backups?selection-sets=%5B%22%22%5D", headers: authorization)!, authorization);
        var selection = $"{{\"Include\":[[\"{parts.Replace("/", "\",\"")}\"]],\"Exclude\":[]}}";
        WaitForSession(Send(41, "POST", $"/c9/session/restore?location={Uri.EscapeDataString(Path.Combine(home, "restored"))}", selection, "application/json", authorization)!, authorization);
        Assert.Equal("kept", File.ReadAllText(Path.Combine(home, "restored", "src", "b.txt")));
        // a.txt's absence from the restore shows that the second backup removed it from the
        // target.
        Assert.False(File.Exists(Path.Combine(home, "restored", "src", "a.txt")));
    }

    /// <summary>Waits until the session that a response names has run: listed in the agent's sessions, then no longer.</summary>
    internal static string WaitForSession(string response, string authorization, string? session = null)
    {
        // With no session given, the id is taken from the response body, the text after the last
        // blank line with spaces, brackets and quotes stripped: a body of ["abc"] gives abc.
        session ??= response[(response.LastIndexOf("\r\n\r\n", StringComparison.Ordinal) + 4)..].Trim().Trim('[', ']').Trim().Trim('"');
        // An empty id is contained in every list, which would end the first loop at once and keep
        // the second waiting its whole time.
        Assert.NotEmpty(session);
        // Waits up to 150 × 200 ms (30 s) for the session to show; if it never does, this loop
        // times out and the next one ends at once.
        for (var attempt = 0; attempt < 150 && !Send(41, "GET", "/c9/session", headers: authorization)!.Contains(session); attempt++)
            Thread.Sleep(200);
        // Then waits up to 240 × 500 ms (two minutes) until it is gone; neither loop fails on
        // timeout, so the caller's checks report it.
        for (var attempt = 0; attempt < 240 && Send(41, "GET", "/c9/session", headers: authorization)!.Contains(session); attempt++)
            Thread.Sleep(500);
        // Callers use the id, for example, to find the session's lines in data.log.
        return session;
    }
}
