using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using GalrozaOne.Agent.Configuration;
using GalrozaOne.IO.FS9;
using GalrozaOne.Linux.Scheduler;
using GalrozaOne.Reflection;
using Xunit;

namespace GalrozaOne.Tests.Programs;

// The updater reads its settings from the agent's configuration file and keeps its task and downloads where the code
// puts them for this user (as root: /etc, /etc/cron.d, /var/lib); each test puts back what it changed there.
[Collection("Agent configuration file")]
public class UpdaterTests
{
    /// <summary>
    /// Both the updater's path and its cron line are matched through this path, which TaskLines
    /// looks for.
    /// </summary>
    private static readonly string Updater = Path.Combine(AppContext.BaseDirectory, "GalrozaOne.Updater.dll");

    private static void RunUpdater(params string[] arguments)
    {
        // Output is redirected and read to the end before WaitForExit, so a full pipe can't stall
        // the child.
        var startInfo = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, UseShellExecute = false };
        startInfo.ArgumentList.Add(Updater);
        foreach (var argument in arguments)
            startInfo.ArgumentList.Add(argument);
        // Sets NTP_SERVER to loopback in the updater's environment.
        startInfo.Environment["NTP_SERVER"] = "127.0.0.1";
        using var process = Process.Start(startInfo)!;
        process.StandardOutput.ReadToEnd();
        // Waits up to 120 seconds; a hang or a nonzero exit code fails the test.
        Assert.True(process.WaitForExit(120_000));
        Assert.Equal(0, process.ExitCode);
    }

    /// <summary>
    /// Collects every line in the cron directory's files that names the updater DLL, whichever file
    /// the task was written to.
    /// </summary>
    private static string[] TaskLines() => Directory.EnumerateFiles(new LinuxCrondirScheduledTaskProvider().Crondir)
        .SelectMany(File.ReadAllLines).Where(l => l.Contains(Updater)).ToArray();

    /// <summary>
    /// Resolves one of the local file system's special directories to a platform path, matching
    /// what the updater itself uses.
    /// </summary>
    private static string Local(Func<ISpecialDirectoriesFileSystem9, EntryPath> directory)
        => directory(UnifiedFileSystem9.Local.AsService<ISpecialDirectoriesFileSystem9>()!).ToPlatform();

    /// <summary>Runs the update check against the update-server stand-in holding <paramref name="remoteVersion"/>;
    /// returns the package that the updater fetched (null if none) and whether it left the install to cron.</summary>
    private static (byte[]? Package, bool HandedToCron) CheckForUpdate(string remoteVersion)
    {
        var serverRoot = Directory.CreateTempSubdirectory("galroza-updates-").FullName;
        var configuration = AgentFileConfigurationAccessorSource.GetConfigurationPath().ToPlatform();
        var savedConfiguration = File.Exists(configuration) ? File.ReadAllText(configuration) : null;
        var storage = Local(d => d.GetLocalStorageDirectory());
        var package = Path.Combine(storage, "packages", "galroza-one-backup_all.deb");
        var marker = GalrozaOne.Configuration.File.UpdatePath;
        // Only directories missing before the run are listed, so the cleanup deletes those and
        // leaves existing ones untouched.
        var created = new[] { storage, Path.GetDirectoryName(marker)! }.Where(d => !Directory.Exists(d)).ToList();
        const string cronOnce = "/etc/cron.d/arxone-upgrade-once";
        try
        {
            using var server = new StandInProcess("GalrozaOne.Stubs.UpdateServer", "Update server on", "--root", serverRoot);
            Directory.CreateDirectory(Path.Combine(serverRoot, "backup"));
            File.WriteAllText(Path.Combine(serverRoot, "backup", "version"), remoteVersion + "\n");
            File.WriteAllText(Path.Combine(serverRoot, "backup", "url"), $"http://127.0.0.1:{server.Port}/packages/{Path.GetFileName(package)}\n");
            Directory.CreateDirectory(Path.Combine(serverRoot, "packages"));
            // The package's content names its version, so a test can tell exactly which package
            // was fetched.
            File.WriteAllText(Path.Combine(serverRoot, "packages", Path.GetFileName(package)), "package " + remoteVersion);
            Directory.CreateDirectory(Path.GetDirectoryName(configuration)!);
            // Appends the setting to any saved configuration, which keeps the original lines; the
            // finally block writes the saved text back.
            File.WriteAllText(configuration, $"{savedConfiguration}\nBranding.DownloadServerRoot = http://127.0.0.1:{server.Port}/\n");

            RunUpdater();

            // The install counts as left to cron only if the one-shot cron file exists and
            // mentions the fast temp directory, where the upgrade script is placed.
            var handedToCron = File.Exists(cronOnce) && File.ReadAllText(cronOnce).Contains(Local(d => d.GetFastTempDirectory()));
            return (File.Exists(package) ? File.ReadAllBytes(package) : null, handedToCron);
        }
        finally
        {
            // A configuration file that did not exist before is deleted rather than left holding
            // the test's setting.
            if (savedConfiguration == null)
                File.Delete(configuration);
            else
                File.WriteAllText(configuration, savedConfiguration);
            // Removes the one-shot cron entry, the package, the update marker and the upgrade
            // script, whichever of them the run created.
            foreach (var file in new[] { cronOnce, package, marker, Path.Combine(Local(d => d.GetFastTempDirectory()), "arxone-upgrade.sh") })
                if (File.Exists(file))
                    File.Delete(file);
            created.Where(Directory.Exists).ToList().ForEach(d => Directory.Delete(d, true));
            Directory.Delete(serverRoot, true);
        }
    }

    [Fact]
    public void ANewerVersionOnTheUpdateServerIsFetchedAndItsInstallLeftToCron()
    {
        var (package, handedToCron) = CheckForUpdate("99.0.0.0");

        Assert.Equal("package 99.0.0.0"u8.ToArray(), package);
        Assert.True(handedToCron);
    }

    [Fact]
    public void AnOlderVersionOnTheUpdateServerIsNotFetched()
    {
        var (package, handedToCron) = CheckForUpdate("0.1.0.0");

        Assert.Null(package);
        Assert.False(handedToCron);
    }

    [Fact]
    public void InstallWritesTheUpdateTaskAndUninstallRemovesIt()
    {
        try
        {
            RunUpdater("--install");
            Assert.Single(TaskLines());
            RunUpdater("--uninstall");
            Assert.Empty(TaskLines());
        }
        finally
        {
            // If an assertion fails after --install, the task would otherwise stay in the cron
            // directory for later tests.
            if (TaskLines().Length > 0)
                RunUpdater("--uninstall");
        }
    }

    [Fact]
    public void UpgradeLeavesTheUpdateTaskAlone()
    {
        // With --upgrade, --install adds no cron line, given that no updater task existed before.
        RunUpdater("--upgrade", "--install");

        Assert.Empty(TaskLines());
    }
}
