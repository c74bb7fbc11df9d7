using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using GalrozaOne.Information;
using GalrozaOne.Information.Platform;
using GalrozaOne.IO.FS9;
using GalrozaOne.Log;
using GalrozaOne.MacOs.IO.FS9;
using GalrozaOne.MacOs.Scheduler;
using GalrozaOne.MetaAssembly.One;
using GalrozaOne.Net.Proxy;
using GalrozaOne.Reflection;
using GalrozaOne.Scheduler;
using GalrozaOne.Security.User;
using Xunit;

namespace GalrozaOne.Tests.Platform;

public class MacFileSystemTests
{
    /// <summary>Runs this class's <paramref name="method"/> apart (as nobody, HOME and TMPDIR in a temp folder); gives its output.</summary>
    private static string RunApart(string method)
    {
        var home = Directory.CreateTempSubdirectory("galroza-macos-").FullName;
        try
        {
            var startInfo = ProgramTestHelpers.IsolatedStartInfo("GalrozaOne.Tests", home, $"{typeof(MacFileSystemTests).FullName}.{method}");
            startInfo.RedirectStandardError = true;
            using var process = System.Diagnostics.Process.Start(startInfo)!;
            var error = process.StandardError.ReadToEndAsync();
            var output = process.StandardOutput.ReadToEnd();
            Assert.True(process.WaitForExit(120_000));
            Assert.True(process.ExitCode == 0, error.Result);
            return output;
        }
        finally
        {
            Directory.Delete(home, true);
        }
    }

    /// <summary>
    /// Runs <see cref="LocalFileSystemOfMacOs"/> apart (as nobody, HOME and TMPDIR in a temp folder): its platform
    /// module must not be loaded into the test run.
    /// </summary>
    [Fact]
    public void TheMacOsModuleServesTheLocalFileSystemAndItsSpecialFolders()
    {
        Assert.EndsWith("\na.txt|sub:hello", RunApart(nameof(LocalFileSystemOfMacOs)));
    }

    /// <summary>
    /// On the macOS kernel, PlatformProvider's own assembly list takes the Unix module after the macOS one: the system
    /// logger (which every backup and restore writes its end to) and the scheduled tasks of the report's and updater's
    /// --install come from it, the tasks through the launchd provider.
    /// </summary>
    [Fact]
    public void OnMacOsTheUnixModuleGivesTheSystemLoggerAndTheScheduler()
    {
        RunApart(nameof(LoggerAndSchedulerOfMacOs));
    }

    /// <summary>
    /// On macOS the system proxy comes from <c>scutil --proxy</c> (here a stand-in on PATH), which gives the port on a
    /// line of its own: the proxy's URI keeps it.
    /// </summary>
    [Fact]
    public void OnMacOsTheSystemProxyKeepsItsPort()
    {
        RunApart(nameof(ProxyOfMacOs));
    }

    /// <summary>
    /// On macOS the local groups come from <c>dscl . -list /Groups PrimaryGroupID</c> (here a stand-in on PATH that, as
    /// the tool does, gives XML when asked with <c>-plist</c>): each name and id pair of its listing is a group.
    /// </summary>
    [Fact]
    public void OnMacOsTheLocalGroupsAreReadFromTheDirectoryListing()
    {
        RunApart(nameof(GroupsOfMacOs));
    }

    /// <summary>Puts a stand-in for the macOS tool <paramref name="tool"/>, a shell script, first on PATH.</summary>
    private static void PutStandInOnPath(string tool, string script)
    {
        var bin = Directory.CreateDirectory(Path.Combine(Environment.GetEnvironmentVariable("HOME")!, tool + "-bin")).FullName;
        File.WriteAllText(Path.Combine(bin, tool), "#!/bin/sh\n" + script);
        File.SetUnixFileMode(Path.Combine(bin, tool), (UnixFileMode)0x1ED);
        Environment.SetEnvironmentVariable("PATH", bin + ":" + Environment.GetEnvironmentVariable("PATH"));
    }

    private static void GroupsOfMacOs()
    {
        typeof(PlatformProvider).GetField("_platform", BindingFlags.Static | BindingFlags.NonPublic)!
            .SetValue(null, (OSKernelType.MacOS, OSDistributionType.Default));
        PutStandInOnPath("dscl", "[ \"$1\" = -plist ] && exec echo '<?xml version=\"1.0\"?><plist version=\"1.0\"><array/></plist>'\nprintf '_www    70\\nstaff   20\\n'\n");
        var group = Assert.Single(UserProfile.GetAllGroups());
        Assert.Equal(("staff", 20), (group.Name, group.Id));
    }

    private static void ProxyOfMacOs()
    {
        typeof(PlatformProvider).GetField("_platform", BindingFlags.Static | BindingFlags.NonPublic)!
            .SetValue(null, (OSKernelType.MacOS, OSDistributionType.Default));
        PutStandInOnPath("scutil", "printf '<dictionary> {\\n  HTTPEnable : 1\\n  HTTPPort : 3128\\n  HTTPProxy : proxy.example\\n}\\n'\n");
        Assert.Equal("http=http://proxy.example:3128/", PlatformProvider.GetImplementation<ISystemProxyProvider>().GetDirectProxyUrl().ProxyList);
    }

    private static void LoggerAndSchedulerOfMacOs()
    {
        typeof(PlatformProvider).GetField("_platform", BindingFlags.Static | BindingFlags.NonPublic)!
            .SetValue(null, (OSKernelType.MacOS, OSDistributionType.Default));
        Assert.Equal("SyslogLogger", PlatformProvider.GetImplementation<ISystemLogger>().GetType().Name);
        using var one = new OneFactory();
        var scheduler = one.Get<IScheduledTaskProvider>();
        Assert.Equal("CrondirTaskProvider", scheduler.GetType().Name);
        var providers = (IEnumerable<object>)scheduler.GetType().GetMethod("GetTaskProviders", BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(scheduler, null)!;
        Assert.IsType<LaunchctlScheduledTaskProvider>(Assert.Single(providers));
    }

    /// <summary>
    /// On macOS, PlatformProvider holds GalrozaOne.Common.MacOS, GalrozaOne.Common.Unix and GalrozaOne.Common: the local file system comes from them.
    /// </summary>
    private static void LocalFileSystemOfMacOs()
    {
        typeof(PlatformProvider).GetField("_platform", BindingFlags.Static | BindingFlags.NonPublic)!
            .SetValue(null, (OSKernelType.MacOS, OSDistributionType.Default));
        var fs = UnifiedFileSystem9.Local;
        var special = fs.AsService<ISpecialDirectoriesFileSystem9>()!;
        var home = EntryPath.FromUnix(Environment.GetEnvironmentVariable("HOME"));
        var tool = special.ToolRelativePath;
        Assert.Equal(EntryPath.FromUnix(Path.GetTempPath()) / tool, special.GetTempDirectory());
        Assert.Equal(EntryPath.FromUnix(Path.GetTempPath()) / tool, special.GetFastTempDirectory());
        Assert.Equal(home / "Library" / "Preferences" / tool, special.GetConfigurationDirectory());
        Assert.Equal(home / "Library" / "Logs" / tool, special.GetLogDirectory());
        Assert.Equal(home / "Library" / "Caches" / tool, special.GetCacheDirectory());
        Assert.Equal(home / ".var" / "spool" / tool, special.GetSpoolDirectory());

        var folder = special.GetTempDirectory();
        fs.Write(folder / "a.txt", "hello");
        fs.Write(folder / "sub" / "b.txt", "b");
        using var reader = new StreamReader(fs.Open(folder / "a.txt"));
        Console.Write("\n" + string.Join("|", fs.GetChildren(folder).Select(p => p.Name).Order()) + ":" + reader.ReadToEnd());
    }
}
