/*
 * Runs as a scheduled daily reporter or, when started with a switch, registers or removes that
 * schedule. Main prepares assembly resolution, may hand off to a relaunched process, then parses
 * the install, upgrade and uninstall switches. Without a switch, it queries the past day of
 * continuous-transfer starts and mails one transfer report per session group. That reporting runs
 * inside a log scope that queues entries on local disk and forwards them to the data log. Every
 * service comes from the single OneFactory created in Main.
 */
using GalrozaOne.Agent.Configuration;
using GalrozaOne.Backup.Core.Report;
using GalrozaOne.Backup.Core.Report.Parts;
using GalrozaOne.CommandLine;
using GalrozaOne.Core;
using GalrozaOne.Core.Backup9.Session;
using GalrozaOne.Core.Configuration;
using GalrozaOne.Core.Log;
using GalrozaOne.Core.Objects.Report;
using GalrozaOne.Core.Utility;
using GalrozaOne.IO.FS9;
using GalrozaOne.Log;
using GalrozaOne.MetaAssembly;
using GalrozaOne.MetaAssembly.One;
using GalrozaOne.Reflection;
using GalrozaOne.Scheduler;
using GalrozaOne.Security;
using GalrozaOne.Security.Credentials.Universal;
using GalrozaOne.Server;
using GalrozaOne.Server.Client.Unified;
using GalrozaOne.Server.Objects;
using GalrozaOne.Time;
using GalrozaOne.Utility;
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace GalrozaOne.Backup.Report;
public static class ReportApplication
{
    public static void Main()
    {
        // Called before the relaunch check and before any factory or logging object is created.
        AssemblyResolver.Setup();
        // When the check relaunches the process, this instance stops and the relaunched one does
        // the work.
        if (CoreCheck.Relaunch(out _))
            return;
        // The factory and the default log scope are disposed when Main returns, after the install
        // or report work finishes.
        using var one = new OneFactory();
        using var logWriter = Log9WriterScope.CreateDefault();
        var installParameter = new BoolParameter("install", "Installs the application as a service");
        var upgradeParameter = new BoolParameter("upgrade", "Performs a post-upgrade operation");
        var uninstallParameter = new BoolParameter("uninstall", "Uninstalls the application as a service");
        // All three switches are added before Parse, so their Value properties can be read only
        // after this point.
        var argumentsParser = new ArgumentsParser();
        argumentsParser.Add(installParameter);
        argumentsParser.Add(upgradeParameter);
        argumentsParser.Add(uninstallParameter);
        argumentsParser.Parse();
        // The upgrade switch is checked first and does nothing. When both install and uninstall
        // are given, install wins.
        if (installParameter.Value || uninstallParameter.Value || upgradeParameter.Value)
        {
            if (upgradeParameter.Value)
                return;
            // Only reached for install or uninstall, so passing false here means the uninstall
            // switch was set.
            InstallOrUninstall(one, installParameter.Value);
        }
        else
        {
            // While reporting, log output goes through the writer from CreateDefault instead of
            // the default scope.
            using (CreateDefault(one))
                Report(one);
        }
    }

    private static void Report(IOneFactory one)
    {
        // Read once, so the whole query window ends at this instant.
        var now = Now.DateTimeOffset.GetDate();
        var agentBootConfiguration = one.Get<AgentBootConfiguration>();
        var backupTask = one.Get<AgentConfiguration>().CoreAccount;
        var presentation = one.Get<PresentationConfiguration>();
        var reportConfiguration = one.Get<ReportConfiguration>();
        var branding = one.Get<BrandingConfiguration>();
        // Uses the boot configuration's server nodes and client parameters, and runs before the
        // client below is created and any mail is sent.
        TransferSessionsProvider.CheckUnendedContinuousSessions(backupTask, agentBootConfiguration.CoreAccountServerNodes, agentBootConfiguration.PrilanixClientParameters);
        using var prilanix = agentBootConfiguration.CreatePrilanixApi9Client();
        // Sends one e-mail per session group that started a continuous transfer in the 24 hours
        // before now. Entries without a group are skipped, and a repeated group is mailed only
        // once.
        foreach (var transferSessionsLog in prilanix.AsService<IDataPrilanixApi9>()
            .GetData(CoreEvent9.TransferAssessmentStartBackupContinuous,
                minimumTime: now.UtcDateTime - 1.days(), maximumTime: now.UtcDateTime)
                .Select(l => l.Group).Distinct().Where(l => l != null))
        {
            // With JoinBackupDetailsReport true the attachment report kind is sent, otherwise the
            // default one. The null-conditional chain passes a null password when none is
            // configured. The recipient list is copied to a new array for each mail.
            Report9.SendEmail(backupTask.AccountName, prilanix, presentation, branding,
                reportConfiguration.EmailTransferReportsTo.ToArray(),
                reportConfiguration.JoinBackupDetailsReport
                ? SessionReportKind.AttachmentTransferReport
                : SessionReportKind.DefaultTransferReport,
                presentation.CultureInfo,
                new ReportReference(backupTask.AccountName, transferSessionsLog),
                reportConfiguration.GetAttachmentsPassword(backupTask)?.Value?.ToInsecureString());
        }
    }
    /// <summary>
    /// Chains a disk-queue writer on the local file system in front of a data-log writer built from
    /// the boot configuration. The caller's using block disposes the returned scope.
    /// </summary>
    private static Log9WriterScope CreateDefault(IOneFactory one)
    {
        var bootConfiguration = one.Get<AgentBootConfiguration>();
        var prilanixLog = new PrilanixDataLog9Writer(bootConfiguration, bootConfiguration.PrilanixClientParameters);
        var defaultLogWriter = new DiskQueueLog9Writer(UnifiedFileSystem9.Local, prilanixLog).WithoutLogRootRaw();
        return Log9WriterScope.Create(defaultLogWriter);
    }

    /// <summary>
    /// Install registers the task for the executing assembly. Uninstall removes it by that same
    /// assembly, so both operations find the same task.
    /// </summary>
    private static void InstallOrUninstall(IOneFactory one, bool install)
    {
        var scheduledTaskProvider = one.Get<IScheduledTaskProvider>();
        // run this daily at 8am
        var assembly = Assembly.GetExecutingAssembly();
        // The start time is 8 hours plus a random minute count from GenerateInt(0, 15); for
        // example, 7 gives 08:07. All seven days are listed, so the task is scheduled every day.
        if (install)
            scheduledTaskProvider.Register("Galroza One Backup daily report", null, assembly, null,
                8.h() + RandomGenerator.GenerateInt(0, 15).mn(), 20.h(),
                true,
                new[] { DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Thursday, DayOfWeek.Friday, DayOfWeek.Saturday, DayOfWeek.Sunday });
        else
            scheduledTaskProvider.Unregister(assembly);
    }
}
