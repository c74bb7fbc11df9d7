using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace GalrozaOne.Tests.Programs;

public class EngineTests
{
    private static Process StartEngine(int? port, params string[] arguments)
    {
        var startInfo = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, UseShellExecute = false };
        startInfo.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "GalrozaOne.Engine.dll"));
        foreach (var argument in arguments)
            startInfo.ArgumentList.Add(argument);
        if (port.HasValue)
            startInfo.Environment["GalrozaOneEngineHttpPort"] = port.Value.ToString();
        startInfo.Environment["NTP_SERVER"] = "127.0.0.1";
        return Process.Start(startInfo)!;
    }

    [Fact]
    public void HelpListsTheServiceOptions()
    {
        using var engine = StartEngine(null, "--help");
        var output = engine.StandardOutput.ReadToEnd();
        Assert.True(engine.WaitForExit(60_000));
        foreach (var option in new[] { "--install", "--uninstall", "--service-name=<value>", "--setup-url", "--is-cloud" })
            Assert.Contains(option, output);
    }

    [Fact]
    public void InstallThenUninstallRegistersAndRemovesTheService()
    {
        const string name = "galroza-ci-engine";
        using (var install = StartEngine(null, "--install", "--service-name=" + name))
        {
            install.StandardOutput.ReadToEnd();
            Assert.True(install.WaitForExit(60_000));
        }
        var installed = File.Exists("/etc/init.d/" + name);
        using (var uninstall = StartEngine(null, "--uninstall", "--service-name=" + name))
        {
            uninstall.StandardOutput.ReadToEnd();
            Assert.True(uninstall.WaitForExit(60_000));
        }
        Assert.True(installed);
        Assert.False(File.Exists("/etc/init.d/" + name));
    }

    [Fact]
    public void TheServiceAnswersStatusOnTheConfiguredPort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        using var engine = StartEngine(port);
        engine.BeginOutputReadLine();
        try
        {
            using var client = new System.Net.Http.HttpClient { Timeout = TimeSpan.FromSeconds(5) };
            string? page = null;
            for (var attempt = 0; attempt < 60 && page == null; attempt++)
            {
                try { page = client.GetStringAsync($"http://127.0.0.1:{port}/status").Result; }
                catch (AggregateException) { Thread.Sleep(500); }
            }
            Assert.NotNull(page);
            Assert.Contains("Galroza One backup service", page);
        }
        finally
        {
            engine.Kill(true);
            engine.WaitForExit();
        }
    }
}
