using System;
using System.Diagnostics;
using System.IO;
using System.Net.Mime;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using GalrozaOne.Net.Http;
using GalrozaOne.Security;
using GalrozaOne.Security.Certificates;
using GalrozaOne.Security.Secret;
using GalrozaOne.Server.Client.Http;
using Xunit;

namespace GalrozaOne.Tests.Programs;

/// <summary>The Azure plug-in run by the agent, as the engine asks it, against the Graph and backup-server stand-ins.</summary>
[Collection(nameof(AgentTests))]
public class AzureAgentTests : IDisposable
{
    /// <summary>
    /// Used both as the first path segment of the drive and as the credential's user name.
    /// </summary>
    private const string Tenant = "5f0c6d1e-0000-4000-8000-000000000001";
    private const string Authorization = "X-GalrozaOne-Authorized-Account: reseller-customer\r\n";
    private readonly string home = Directory.CreateTempSubdirectory("galroza-azure-").FullName;
    private readonly StandInProcess graph;
    private readonly StandInProcess server;
    private readonly Process agent;

    public AzureAgentTests()
    {
        // CreateDirectory returns the Documents folder, so its Parent is alice's drive root, which
        // gets the remaining files.
        var drive = Directory.CreateDirectory(Path.Combine(home, "graph", "alice@contoso.test", "Documents")).Parent!.FullName;
        File.WriteAllText(Path.Combine(drive, "Documents", "report.txt"), "quarterly figures");
        File.WriteAllText(Path.Combine(drive, "Documents", "plan.txt"), "next steps");
        File.WriteAllText(Path.Combine(drive, "notes.txt"), "n");
        // The photo's 150,000 random bytes do not compress, so after the backup a stored file at
        // least that large shows that its content reached the server.
        File.WriteAllBytes(Path.Combine(drive, "photo.bin"), RandomNumberGenerator.GetBytes(150_000));
        // written an hour ago (the plug-in dates its items a minute after their last write)
        foreach (var path in Directory.GetFileSystemEntries(drive, "*", SearchOption.AllDirectories))
            File.SetLastWriteTimeUtc(path, DateTime.UtcNow.AddHours(-1));
        graph = new StandInProcess("GalrozaOne.Stubs.GraphServer", "Graph stand-in on", "--data", Path.Combine(home, "graph"));
        // the server's global value that the plug-in asks for (its application's client ID)
        Directory.CreateDirectory(Path.Combine(home, "server", "configuration"));
        File.WriteAllText(Path.Combine(home, "server", "configuration", "AzureClientID"), "galroza-test-client");
        agent = ProgramTestHelpers.StartAgentWithCustomer(home, out server, startInfo =>
        {
            startInfo.Environment["GALROZAONE_AZURE_GRAPH_URI"] = $"http://127.0.0.1:{graph.Port}/v1.0/";
            startInfo.Environment["GALROZAONE_AZURE_LOGIN_URI"] = $"http://127.0.0.1:{graph.Port}/";
        });
    }

    public void Dispose()
    {
        agent.Kill(true);
        agent.WaitForExit();
        server.Dispose();
        graph.Dispose();
        Directory.Delete(home, true);
    }

    /// <summary>
    /// Every request carries the Authorization header, so the agent acts for the reseller-customer
    /// account whose storage the test later inspects.
    /// </summary>
    private static string? Send(string method, string path, string? body = null, string contentType = "application/json")
        => AgentTests.Send(41, method, path, body, contentType, Authorization);

    [Fact]
    public void AOneDriveUsersDriveIsListedBackedUpAndRestoredThroughTheAgent()
    {
        // Accepts any 20x status from storing the credential for the tenant's OneDrive path.
        Assert.StartsWith("HTTP/1.1 20", ProgramTestHelpers.SetCredential($"{Tenant}/onedrive", Tenant, "", Authorization));
        var drive = $"{Tenant}/onedrive/alice@contoso.test";
        var children = Send("GET", $"/c9/file/local/{drive}/children")!;
        Assert.Contains("\"Documents\"", children);
        Assert.Contains("\"photo.bin\"", children);
        Assert.StartsWith("HTTP/1.1 201", Send("PUT", $"/c9/file/selection/{drive}?include=%5B%22%22%5D&exclude=%5B%5D"));
        AgentTests.WaitForSession(Send("POST", "/c9/session/backups?selection-sets=%5B%22%22%5D")!, Authorization);
        var storage = Path.Combine(home, "server", "accounts", "reseller-customer", "storage");
        Assert.Contains(Directory.GetFiles(storage, "*", SearchOption.AllDirectories), f => new FileInfo(f).Length >= 150_000);
        var data = Path.Combine(home, "graph", "alice@contoso.test");
        // Keeps the photo's bytes before the drive is wiped, since the random content can't be
        // rebuilt for the comparison.
        var photo = File.ReadAllBytes(Path.Combine(data, "photo.bin"));
        Directory.Delete(data, true);
        // Only the drive's content is gone; the user's folder is recreated empty, so the restore
        // must rebuild every file and folder.
        Directory.CreateDirectory(data);
        var selection = $"{{\"Include\":[[\"{drive.Replace("/", "\",\"")}\"]],\"Exclude\":[]}}";
        AgentTests.WaitForSession(Send("POST", "/c9/session/restore", selection)!, Authorization);
        Assert.Equal("quarterly figures", File.ReadAllText(Path.Combine(data, "Documents", "report.txt")));
        Assert.Equal("next steps", File.ReadAllText(Path.Combine(data, "Documents", "plan.txt")));
        Assert.Equal("n", File.ReadAllText(Path.Combine(data, "notes.txt")));
        Assert.Equal(photo, File.ReadAllBytes(Path.Combine(data, "photo.bin")));
    }
}
