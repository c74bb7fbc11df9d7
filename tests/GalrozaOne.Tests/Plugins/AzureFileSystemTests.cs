using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Threading.Tasks;
using GalrozaOne.AzureFileSystem.Helper;
using GalrozaOne.IO.FS9;
using GalrozaOne.Security.Credentials.Universal;
using Xunit;

namespace GalrozaOne.Tests.Plugins;

public class AzureFileSystemTests : IDisposable
{
    private readonly string data = Directory.CreateTempSubdirectory("galroza-graph-").FullName;
    private readonly Process graph;
    private readonly int port;

    public AzureFileSystemTests()
    {
        // the Graph stand-in, built beside this assembly, on a free loopback port
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        var server = Path.Combine(AppContext.BaseDirectory, "GalrozaOne.Stubs.GraphServer.dll");
        graph = new Process { StartInfo = new ProcessStartInfo("dotnet") { ArgumentList = { server, "--port", port.ToString(), "--data", data }, RedirectStandardOutput = true, UseShellExecute = false } };
        var listening = new TaskCompletionSource();
        graph.OutputDataReceived += (_, e) => { if (e.Data is null || e.Data.StartsWith("Graph stand-in on")) listening.TrySetResult(); };
        graph.Start();
        graph.BeginOutputReadLine();
        if (!listening.Task.Wait(TimeSpan.FromSeconds(30)) || graph.HasExited)
        {
            Dispose();
            throw new InvalidOperationException("Graph stand-in did not start");
        }
    }

    public void Dispose()
    {
        graph.Kill(true);
        graph.WaitForExit();
        graph.Dispose();
        Directory.Delete(data, true);
    }

    [Fact]
    public void TheAzurePlugInListsAUsersDriveItemsFromTheGraphStandIn()
    {
        Directory.CreateDirectory(Path.Combine(data, "alice@contoso.test", "Documents"));
        File.WriteAllText(Path.Combine(data, "alice@contoso.test", "Documents", "report.txt"), "quarterly figures");
        File.WriteAllText(Path.Combine(data, "alice@contoso.test", "notes.txt"), "n");
        HttpClientHelper.GraphUri = new Uri($"http://127.0.0.1:{port}/v1.0/");
        HttpClientHelper.LoginUri = new Uri($"http://127.0.0.1:{port}/");

        // a tenant credential: the tenant as user name, no password
        const string tenant = "5f0c6d1e-0000-4000-8000-000000000001";
        using var fs = UnifiedFileSystem9.CreateUnified(new PasswordCredential(tenant, new SecureString()));
        var organization = EntryPath.Absolute(tenant, "onedrive");
        Assert.Equal(new[] { "alice@contoso.test" }, fs.GetChildren(organization).Select(p => p.Name));
        var drive = organization / "alice@contoso.test";
        Assert.Equal(new[] { "Documents", "notes.txt" }, fs.GetChildren(drive).Select(p => p.Name).OrderBy(n => n, StringComparer.Ordinal));
        var file = Assert.Single(fs.GetChildren(drive / "Documents"));
        Assert.Equal("report.txt", file.Name);
        using var reader = new StreamReader(fs.Open(file));
        Assert.Equal("quarterly figures", reader.ReadToEnd());
    }
}
