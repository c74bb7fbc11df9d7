using System;
using System.IO;
using System.Linq;
using System.Security;
using GalrozaOne.AzureFileSystem.Helper;
using GalrozaOne.IO.FS9;
using GalrozaOne.Security.Credentials.Universal;
using Xunit;

namespace GalrozaOne.Tests.Plugins;

public class AzureFileSystemTests : IDisposable
{
    private readonly string data = Directory.CreateTempSubdirectory("galroza-graph-").FullName;
    private readonly StandInProcess graph;
    private readonly int port;

    public AzureFileSystemTests()
    {
        graph = new StandInProcess("GalrozaOne.Stubs.GraphServer", "Graph stand-in on", "--data", data);
        port = graph.Port;
    }

    public void Dispose()
    {
        graph.Dispose();
        Directory.Delete(data, true);
    }

    [Fact]
    public void TheAzurePlugInListsAUsersDriveItemsFromTheGraphStandIn()
    {
        Directory.CreateDirectory(Path.Combine(data, "alice@contoso.test", "Documents"));
        File.WriteAllText(Path.Combine(data, "alice@contoso.test", "Documents", "report.txt"), "quarterly figures");
        File.WriteAllText(Path.Combine(data, "alice@contoso.test", "notes.txt"), "n");
        // GraphUri and LoginUri are static, so each test sets both before it creates the file
        // system.
        HttpClientHelper.GraphUri = new Uri($"http://127.0.0.1:{port}/v1.0/");
        HttpClientHelper.LoginUri = new Uri($"http://127.0.0.1:{port}/");

        // a tenant credential: the tenant as user name, no password
        const string tenant = "5f0c6d1e-0000-4000-8000-000000000001";
        using var fs = UnifiedFileSystem9.CreateUnified(new PasswordCredential(tenant, new SecureString()));
        var organization = EntryPath.Absolute(tenant, "onedrive");
        // Listing the organization gives one entry for each user folder in the data folder, here
        // only one.
        Assert.Equal(new[] { "alice@contoso.test" }, fs.GetChildren(organization).Select(p => p.Name));
        var drive = organization / "alice@contoso.test";
        // The drive's children come back in no fixed order, so they are sorted with an ordinal
        // comparer before the comparison.
        Assert.Equal(new[] { "Documents", "notes.txt" }, fs.GetChildren(drive).Select(p => p.Name).OrderBy(n => n, StringComparer.Ordinal));
        var file = Assert.Single(fs.GetChildren(drive / "Documents"));
        Assert.Equal("report.txt", file.Name);
        using var reader = new StreamReader(fs.Open(file));
        Assert.Equal("quarterly figures", reader.ReadToEnd());
    }

    [Fact]
    public void AnEmptyFileWrittenWithoutALengthIsCreatedOnTheDrive()
    {
        Directory.CreateDirectory(Path.Combine(data, "alice@contoso.test"));
        HttpClientHelper.GraphUri = new Uri($"http://127.0.0.1:{port}/v1.0/");
        HttpClientHelper.LoginUri = new Uri($"http://127.0.0.1:{port}/");

        const string tenant = "5f0c6d1e-0000-4000-8000-000000000001";
        using var fs = UnifiedFileSystem9.CreateUnified(new PasswordCredential(tenant, new SecureString()));
        fs.Create(EntryPath.Absolute(tenant, "onedrive") / "alice@contoso.test" / "empty.txt").Dispose();
        Assert.Equal(0, new FileInfo(Path.Combine(data, "alice@contoso.test", "empty.txt")).Length);
    }
}
