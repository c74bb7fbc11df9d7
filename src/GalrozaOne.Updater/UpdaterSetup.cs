/*
 * Entry point for the updater: it reads install, upgrade and uninstall switches, then either
 * manages the updater's scheduled task or runs the application update provider. With no switch it
 * runs ApplicationUpdateProvider. With upgrade it returns without changes. Otherwise install
 * registers the task and uninstall removes it, both keyed by the executing assembly.
 * RegisterUpdateTask turns every configured update schedule into tasks that start this assembly
 * with one random minute offset shared by all of them.
 */
using System.Reflection;
using GalrozaOne.CommandLine;
using GalrozaOne.Core;
using GalrozaOne.IO;
using GalrozaOne.MetaAssembly;
using GalrozaOne.MetaAssembly.One;
using GalrozaOne.Agent.Configuration;
using GalrozaOne.Updater;
using GalrozaOne.Core.Configuration;
using GalrozaOne.Core.Configuration.Stack;
using GalrozaOne.Core.Scheduler;
using GalrozaOne.Diagnostic.Invocation;
using GalrozaOne.Information.Platform;
using GalrozaOne.Log;
using GalrozaOne.Scheduler;
using GalrozaOne.Security;
using GalrozaOne.Setup;
using GalrozaOne.Utility;

internal sealed class UpdaterSetup
{
    private static void Main(string[] args)
    {
        AssemblyResolver.Setup();

        // When the relaunch check reports true, this process stops here and does nothing else.
        if (CoreCheck.Relaunch(out var exitCode))
            return;

        DirectoryEx.SetCurrentDirectoryFromAssembly();

        using var oneFactory = new OneFactory();

        var installParameter = new BoolParameter("install", "Installs the application as a service", null);
        var upgradeParameter = new BoolParameter("upgrade", "Performs a post-upgrade operation", null);
        var uninstallParameter = new BoolParameter("uninstall", "Uninstalls the application as a service", null);
        ArgumentsParser argumentsParser = new();
        argumentsParser.Add(installParameter);
        argumentsParser.Add(upgradeParameter);
        argumentsParser.Add(uninstallParameter);
        argumentsParser.Parse();

        // Upgrade is tested first, so it wins over the other switches. If both install and
        // uninstall are set, install wins because only its value is passed on.
        if (installParameter.Value || uninstallParameter.Value || upgradeParameter.Value)
        {
            if (upgradeParameter.Value)
                return;
            ConfigureUpdater(oneFactory, installParameter.Value);
        }
        else
            oneFactory.Get<ApplicationUpdateProvider>().Run();
    }

    internal static void ConfigureUpdater(IOneFactory oneFactory, bool install)
    {
        var scheduledTaskProvider = oneFactory.Get<IScheduledTaskProvider>();
        var executingAssembly = Assembly.GetExecutingAssembly();
        if (install)
        {
            Log9.Write($"Installing updater");
            try
            {
                // Any exception, whether from resolving the configuration or from registering,
                // retries the whole registration with a configuration read directly from the
                // configuration sources.
                RegisterUpdateTask(scheduledTaskProvider, oneFactory.Get<AgentConfiguration>());
            }
            catch
            {
                RegisterUpdateTask(scheduledTaskProvider, new(ConfigurationStack.FromSources()));
            }
        }
        else
        {
            Log9.Write($"Uninstalling updater");
            scheduledTaskProvider.Unregister(executingAssembly);
        }
    }

    internal static void RegisterUpdateTask(IScheduledTaskProvider scheduledTaskProvider, AgentConfiguration configuration)
    {
        var executingAssembly = Assembly.GetExecutingAssembly();
        // Removing the old task first means a repeated install replaces it rather than adding a
        // second one. When auto setup is required, no task is left at all.
        scheduledTaskProvider.Unregister(executingAssembly);
        if (PlatformProvider.GetImplementation<ISetupProvider>().RequiresAutoSetup)
            return;
        const string taskName = "Galroza One Backup update";
        // The offset is drawn once, so every task shifts its start hour by the same amount.
        var random = RandomGenerator.GenerateTimeSpanMinutes(TimeSpan.Zero, UnitsUtility.mn(60));
        var invocation = DotNetProcessInvocation.Create(executingAssembly.Location);
        // Each legacy configuration schedule holds several backup schedules, and each of those
        // becomes one task.
        var scheduledTasks = configuration.UpdateSchedules.SelectMany(BuildTasks).ToArray();
        scheduledTaskProvider.Create(taskName, null, "Automated software upgrader", scheduledTasks);
        return;

        IEnumerable<ScheduledTask> BuildTasks(ConfigurationScheduleLegacy configurationSchedule) =>
            configurationSchedule.Schedules.Select(CreateTask);

        ScheduledTask CreateTask(BackupSchedule backupSchedule) =>
            new(invocation.ProcessPath, invocation.ProcessArgumentsLine, backupSchedule.HourOfWeek.DayOfWeek,
                backupSchedule.HourOfWeek.HourOfDay + random, backupSchedule.Duration, true);
    }
}
