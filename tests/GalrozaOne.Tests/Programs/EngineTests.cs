using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace GalrozaOne.Tests.Programs;

/// <summary>
/// The engine's agent listens on the fixed messaging port and the engine ends any agent already running before it starts
/// its own: these tests run alone.
/// </summary>
[CollectionDefinition(nameof(EngineTests), DisableParallelization = true)]
[Collection(nameof(EngineTests))]
public class EngineTests
{
    private static int FreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    private static Process StartEngine(int port, params string[] arguments)
    {
        var startInfo = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, UseShellExecute = false };
        startInfo.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "GalrozaOne.Engine.dll"));
        foreach (var argument in arguments)
            startInfo.ArgumentList.Add(argument);
        return Start(startInfo, port);
    }

    private static Process Start(ProcessStartInfo startInfo, int port)
    {
        startInfo.Environment["GalrozaOneEngineHttpPort"] = port.ToString();
        startInfo.Environment["NTP_SERVER"] = "127.0.0.1";
        return Process.Start(startInfo)!;
    }

    private static string RunEngine(int port, params string[] arguments)
    {
        using var engine = StartEngine(port, arguments);
        var output = engine.StandardOutput.ReadToEnd();
        Assert.True(engine.WaitForExit(120_000));
        return output;
    }

    [Fact]
    public void HelpListsTheServiceOptions()
    {
        var output = RunEngine(FreePort(), "--help");
        foreach (var option in new[] { "--install", "--uninstall", "--service-name=<value>", "--setup-url", "--is-cloud" })
            Assert.Contains(option, output);
    }

    [Fact]
    public void SetupUrlNamesTheConfiguredPort()
    {
        var port = FreePort();
        Assert.Contains($"http://localhost:{port}/setup", RunEngine(port, "--setup-url"));
    }

    [Fact]
    public void InstallUpgradeUninstallRunAndRestartAndRemoveTheService()
    {
        const string name = "galroza-ci-engine";
        var port = FreePort();
        var pidFile = "/var/run/" + name + ".pid";
        RunEngine(port, "--install", "--service-name=" + name);
        var installed = File.Exists("/etc/init.d/" + name);
        var pid = File.Exists(pidFile) ? File.ReadAllText(pidFile) : null;
        RunEngine(port, "--upgrade", "--service-name=" + name);
        var restartedPid = File.Exists(pidFile) ? File.ReadAllText(pidFile) : null;
        RunEngine(port, "--uninstall", "--service-name=" + name);
        Assert.True(installed);
        Assert.NotNull(pid);
        Assert.NotNull(restartedPid);
        Assert.NotEqual(pid, restartedPid);
        Assert.False(File.Exists("/etc/init.d/" + name));
    }

    [Fact]
    public void TheServiceAnswersStatusAndForwardsAgentRequestsToTheAgentItStarts()
    {
        // the service and its agent keep their configuration and data under HOME, XDG_CONFIG_HOME and TMPDIR, which
        // the code reads for a user other than root: as root, they run as nobody, with a /dev/shm of their own
        var home = Directory.CreateTempSubdirectory("galroza-engine-").FullName;
        Directory.CreateDirectory(Path.Combine(home, "tmp"));
        File.SetUnixFileMode(home, (UnixFileMode)0x1FF);
        File.SetUnixFileMode(Path.Combine(home, "tmp"), (UnixFileMode)0x1FF);
        var command = $"exec dotnet '{Path.Combine(AppContext.BaseDirectory, "GalrozaOne.Engine.dll")}'";
        var root = Environment.UserName == "root";
        var startInfo = new ProcessStartInfo(root ? "unshare" : "sh") { RedirectStandardOutput = true, UseShellExecute = false };
        foreach (var argument in root ? new[] { "-m", "sh", "-c", "mount -t tmpfs none /dev/shm && exec setpriv --reuid=65534 --regid=65534 --clear-groups sh -c \"$0\"", command } : new[] { "-c", command })
            startInfo.ArgumentList.Add(argument);
        startInfo.Environment["HOME"] = home;
        startInfo.Environment["XDG_CONFIG_HOME"] = Path.Combine(home, "config");
        startInfo.Environment["TMPDIR"] = Path.Combine(home, "tmp");
        var port = FreePort();
        using var engine = Start(startInfo, port);
        engine.BeginOutputReadLine();
        try
        {
            using var client = new System.Net.Http.HttpClient { Timeout = TimeSpan.FromMinutes(3) };
            string? page = null;
            for (var attempt = 0; attempt < 60 && page == null; attempt++)
            {
                try { page = client.GetStringAsync($"http://127.0.0.1:{port}/status").Result; }
                catch (AggregateException) { Thread.Sleep(500); }
            }
            Assert.NotNull(page);
            Assert.Contains("Galroza One backup service", page);
            // the setup page is the agent's (the engine's own routes are /status, /a9/status, /, /s/ and /q)
            using var response = client.GetAsync($"http://127.0.0.1:{port}/setup").Result;
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Contains("name=\"password\"", response.Content.ReadAsStringAsync().Result);
        }
        finally
        {
            engine.Kill(true);
            engine.WaitForExit();
            Directory.Delete(home, true);
        }
    }
}
