/*
 * Runs the report program and the report library against a backup server process that xUnit starts
 * anew for each test, with its data in a temporary directory. The constructor creates the
 * reseller-customer account and loads its CoreAccount; sessions are then written as log entries
 * through a client built from that account. Sent collects what the server stored as reports or
 * mail, and the tests check which sessions it names. The daily run and the install test change the
 * agent's configuration file and cron.d; they put back or remove what they changed in finally
 * blocks.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Globalization;
using GalrozaOne.Agent.Configuration;
using GalrozaOne.Backup.Core.Report;
using GalrozaOne.Backup.Core.Report.Model;
using GalrozaOne.Core.Configuration;
using GalrozaOne.Core.Configuration.Stack;
using GalrozaOne.Core.Objects.Report;
using GalrozaOne.Linux.Scheduler;
using GalrozaOne.Core.Log;
using GalrozaOne.Core.Objects;
using GalrozaOne.Core.Objects.Network;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Core.Values;
using GalrozaOne.Core.Security.Keyrings;
using GalrozaOne.Log;
using GalrozaOne.Log.Descriptors;
using GalrozaOne.Reflection;
using GalrozaOne.Security.Certificates;
using GalrozaOne.Security.Secret;
using GalrozaOne.Server;
using GalrozaOne.Server.Client;
using GalrozaOne.Server.Client.Http;
using GalrozaOne.Server.Client.Unified;
using GalrozaOne.Server.Objects;
using GalrozaOne.Utility;
using Xunit;

namespace GalrozaOne.Tests.Programs;

// The report reads the agent's configuration file (as root: under /etc) for its account and server, and keeps its task
// in cron.d; each test puts back what it changed there. Sessions are written to the backup-server stand-in by the
// server client, as the agent writes them. Other tests that change the agent's configuration file join the collection.
[Collection("Agent configuration file")]
public class ReportTests : IDisposable
{
    private static readonly string Report = Path.Combine(AppContext.BaseDirectory, "GalrozaOne.Backup.Report.dll");
    private readonly string data = Directory.CreateTempSubdirectory("galroza-report-server-").FullName;
    private readonly StandInProcess server;
    private readonly ServerNodes nodes;
    /// <summary>
    /// Certificates are not checked because the server uses its own, and calls retry for up to 30
    /// seconds.
    /// </summary>
    private readonly PrilanixClientParameters parameters = new() { AllowInvalidCertificate = true, RetryTimeout = 30.Seconds() };
    private readonly AccountName name = AccountName.FromLocalFullName("reseller-customer");
    private readonly CoreAccount account;

    public ReportTests()
    {
        server = new StandInProcess("GalrozaOne.Stubs.BackupServer", "Backup server stand-in listening", "--data", data, "--account", "reseller:secret");
        nodes = ProgramTestHelpers.CreateCustomer(server.Port, parameters);
        // The account is loaded with the customer key from the helpers; the null-forgiving
        // operator makes a failed load surface as a null reference later, not here.
        account = PrilanixApi9Client.TryLoadCoreAccount(nodes.ToArray(), name, ProgramTestHelpers.CustomerKey, parameters)!;
    }

    /// <summary>
    /// Called by xUnit after each test, so every test gets a new server and an empty data
    /// directory.
    /// </summary>
    public void Dispose()
    {
        server.Dispose();
        Directory.Delete(data, true);
    }

    /// <summary>A session as the agent logs it: its start, its log key (for the account's private key), its end.</summary>
    private void WriteSession(string session, VoidLog9EventDescriptor start, DateTimeOffset time, VoidLog9EventDescriptor end)
    {
        // A new random log key per session, protected with the account's public key algorithm,
        // written in the session's group so the report can decrypt that session's entries.
        var logKey = new ProtectedEncryptionKey(new LogEncryptionKey().Key, name, account.PrivateKeyCredential.PublicKeyAlgorithm);
        using var client = PrilanixApi9Client.Create(account, nodes, parameters);
        // All three entries share the session's group. The start and key are stamped at time and
        // the end an hour later, so each written session lasts exactly one hour.
        client.AsService<IDataPrilanixApi9>().WriteData(new[]
        {
            start.GetLog9Entry().WithTime(time).WithGroup(new Log9Group(session)),
            CoreEvent9.TransferAssessmentEncryptionKey.GetLog9Entry(logKey).WithTime(time).WithGroup(new Log9Group(session)),
            end.GetLog9Entry().WithTime(time + 1.Hours()).WithGroup(new Log9Group(session)),
        });
    }

    /// <summary>What the server was sent to report or mail.</summary>
    private string Sent() => string.Join("\n", new[] { Path.Combine(data, "accounts", name.ToString(), "reports"), Path.Combine(data, "mail") }
        .Where(Directory.Exists).SelectMany(Directory.EnumerateFiles).Select(File.ReadAllText));

    /// <summary>
    /// Runs the report assembly directly with the given arguments; a nonzero exit fails the test
    /// and shows the program's output.
    /// </summary>
    private static void RunReport(params string[] arguments)
    {
        var startInfo = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, UseShellExecute = false };
        startInfo.ArgumentList.Add(Report);
        foreach (var argument in arguments)
            startInfo.ArgumentList.Add(argument);
        startInfo.Environment["NTP_SERVER"] = "127.0.0.1";
        using var process = Process.Start(startInfo)!;
        var output = process.StandardOutput.ReadToEnd();
        Assert.True(process.WaitForExit(120_000));
        Assert.True(process.ExitCode == 0, output);
    }

    [Fact]
    public void TheDailyReportCoversEachSessionOfTheDayBefore()
    {
        // Local midnight starting today. For example, today - 22h is 02:00 yesterday and today -
        // 4h is 20:00 yesterday; both sessions end within yesterday. today - 46h is 02:00 the day
        // before yesterday, and Now is today, so neither belongs to yesterday's report.
        var today = new DateTimeOffset(DateTime.Today);
        WriteSession("session-early", CoreEvent9.TransferAssessmentStartBackupContinuous, today - 22.Hours(), CoreEvent9.TransferAssessmentEndBackupCycleFinished);
        WriteSession("session-late", CoreEvent9.TransferAssessmentStartBackupContinuous, today - 4.Hours(), CoreEvent9.TransferAssessmentEndBackupCycleFinished);
        WriteSession("session-older", CoreEvent9.TransferAssessmentStartBackupContinuous, today - 46.Hours(), CoreEvent9.TransferAssessmentEndBackupCycleFinished);
        WriteSession("session-today", CoreEvent9.TransferAssessmentStartBackupContinuous, DateTimeOffset.Now, CoreEvent9.TransferAssessmentEndBackupCycleFinished);
        var configuration = AgentFileConfigurationAccessorSource.GetConfigurationPath().ToPlatform();
        // A configuration already on the machine is kept here so the finally block can write it
        // back; if there was none, the file is deleted.
        var savedConfiguration = File.Exists(configuration) ? File.ReadAllText(configuration) : null;
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(configuration)!);
            // The report takes its account, password, server and mail recipient from this file,
            // not from arguments.
            File.WriteAllText(configuration, $"Account = {name}\nPassword = pw\nConfiguration.Servers = 127.0.0.1:{server.Port}\n"
                + "Network.AllowInvalidCertificate = true\nReport.EmailTransferReportsTo = it@customer.example\n");

            RunReport();
        }
        finally
        {
            if (savedConfiguration == null)
                File.Delete(configuration);
            else
                File.WriteAllText(configuration, savedConfiguration);
        }

        // Sent is read after the configuration is restored; the report has already finished, so
        // all it stored is on disk.
        var sent = Sent();
        Assert.Contains("session-early", sent);
        Assert.Contains("session-late", sent);
        Assert.DoesNotContain("session-older", sent);
        Assert.DoesNotContain("session-today", sent);
    }

    [Fact]
    public void InstallWritesTheDailyTaskOnceAndUninstallRemovesIt()
    {
        // Collects every cron.d line that runs the report assembly, from all files in the
        // scheduler's directory.
        static string[] TaskLines() => Directory.EnumerateFiles(new LinuxCrondirScheduledTaskProvider().Crondir)
            .SelectMany(File.ReadAllLines).Where(l => l.Contains(Report)).ToArray();
        try
        {
            RunReport("--install");
            // installed again, at another random minute, the task replaces the one that is there
            RunReport("--install");
            // A second install must replace the task, not add one, so exactly one line remains.
            Assert.Single(TaskLines());
            RunReport("--uninstall");
            Assert.Empty(TaskLines());
        }
        finally
        {
            // Removes the task only when a failed assertion left it installed.
            if (TaskLines().Length > 0)
                RunReport("--uninstall");
        }
    }

    [Fact]
    public void ASessionThatFailedIsMailedAsFailedWithItsDetailsSheet()
    {
        // A session that began two hours ago and ended with the account locked.
        WriteSession("session-failed", CoreEvent9.TransferAssessmentStartBackup, DateTimeOffset.Now - 2.Hours(), CoreEvent9.TransferAssessmentEndBackupFailureLocked);
        var configuration = ConfigurationStack.FromSources();
        using var client = PrilanixApi9Client.Create(account, nodes, parameters);

        // Calls the library directly with configuration read from the default sources; it returns
        // true when the mail was sent. en-US is fixed so the matched English phrase below is used.
        Assert.True(Report9.SendDirectEmail(name, client, new PresentationConfiguration(configuration), new BrandingConfiguration(configuration), new[] { "it@customer.example" },
            SessionReportKind.AttachmentTransferReport, CultureInfo.GetCultureInfo("en-US"), new ReportReference(name, new Log9Group("session-failed"))));

        // the HTML body (Report9.html, the parts' Markdown) tells how the session ended, and the sheet is attached
        var mail = Sent();
        Assert.Contains("account was locked", mail);
        Assert.Contains("sessionId=session-failed", mail);
        Assert.Contains("\"Name\": \"Session report.xlsx\"", mail);
    }

    [Fact]
    public void ASessionThatStartsWithARestoreIsAmongTheTransfers()
    {
        // The entry is built in memory and carries the account in its values; nothing is written
        // to the server.
        var start = CoreEvent9.TransferAssessmentStartRestore.GetLog9Entry().WithTime(DateTimeOffset.Now - 2.Hours())
            .WithGroup(new Log9Group("session-restore")).WithValue(GalrozaOne.Core.ValueInstance.Account, new AccountNameValue(name));

        using var client = PrilanixApi9Client.Create(account, nodes, parameters);
        // The account states come from the server, so the transfer can be matched to the account.
        var states = client.AsService<IAdministrationPrilanixApi9>().GetStatus(RequestedAccountRelation.Self, name);

        // Exactly one transfer must come from a session whose only entry is a restore start.
        var transfer = Assert.Single(Transfer.Get(new ReportData(entries: new[] { start }, accountsStates: states)));

        Assert.Equal(name, transfer.AccountName);
    }
}
