using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using GalrozaOne.Security;
using GalrozaOne.Security.Certificates;
using GalrozaOne.Security.Secret;
using GalrozaOne.Server.Client.Http;
using GalrozaOne.Utility;
using Xunit;

namespace GalrozaOne.Tests.Programs;

/// <summary>A WebDAV folder backed up and restored by the agent, as the engine asks it, against the WebDAV and backup-server stand-ins.</summary>
[Collection(nameof(AgentTests))]
public class WebDavAgentTests : IDisposable
{
    private const string Authorization = "X-GalrozaOne-Authorized-Account: reseller-customer\r\n";
    private readonly string home = Directory.CreateTempSubdirectory("galroza-webdav-").FullName;
    private readonly string share;
    private readonly StandInProcess webDav;
    private readonly StandInProcess server;
    private readonly Process agent;

    public WebDavAgentTests()
    {
        // The share is the WebDAV root, so a URL path such as /back maps to share/back on disk.
        share = Directory.CreateDirectory(Path.Combine(home, "dav")).FullName;
        Directory.CreateDirectory(Path.Combine(share, "docs", "sub"));
        File.WriteAllText(Path.Combine(share, "docs", "a.txt"), "hello webdav");
        // 200,000 random bytes give the backup a binary file of some size to carry.
        File.WriteAllBytes(Path.Combine(share, "docs", "b.bin"), RandomNumberGenerator.GetBytes(200_000));
        File.WriteAllText(Path.Combine(share, "docs", "sub", "c.txt"), "in the sub-folder");
        webDav = new StandInProcess("GalrozaOne.Stubs.WebDavServer", "WebDAV server stand-in on", "--root", share, "--user", "alice:secret");
        agent = ProgramTestHelpers.StartAgentWithCustomer(home, out server);
    }

    public void Dispose()
    {
        agent.Kill(true);
        agent.WaitForExit();
        server.Dispose();
        webDav.Dispose();
        Directory.Delete(home, true);
    }

    /// <summary>
    /// Extra headers are appended after the Authorization header, so a request can add its own, as
    /// the information request does.
    /// </summary>
    private static string? Send(string method, string path, string? body = null, string headers = "")
        => AgentTests.Send(41, method, path, body, "application/json", Authorization + headers);

    /// <summary>The server's credential (at its host and protocol)</summary>
    private void SetCredential(string password)
        => Assert.StartsWith("HTTP/1.1 20", ProgramTestHelpers.SetCredential($"localhost:{webDav.Port}/http", "alice", password, Authorization));

    /// <summary>
    /// Takes the restored copy of docs and compares three files with the share's originals, one of
    /// them in the subfolder.
    /// </summary>
    private void AssertSameFiles(string restored)
    {
        foreach (var file in new[] { "a.txt", "b.bin", Path.Combine("sub", "c.txt") })
            Assert.Equal(File.ReadAllBytes(Path.Combine(share, "docs", file)), File.ReadAllBytes(Path.Combine(restored, file)));
    }

    [Fact]
    public void AWebDavFolderIsListedBackedUpAndRestoredLocallyAndToWebDavAndAWrongPasswordIsReported()
    {
        SetCredential("secret");
        // The source path is host:port, then the protocol, then the folder, the same prefix under
        // which SetCredential stores the login.
        var docs = $"localhost:{webDav.Port}/http/docs";
        var children = Send("GET", $"/c9/file/local/{docs}/children")!;
        Assert.Contains("\"a.txt\"", children);
        Assert.Contains("\"sub\"", children);
        Assert.StartsWith("HTTP/1.1 201", Send("PUT", $"/c9/file/selection/{docs}?include=%5B%22%22%5D&exclude=%5B%5D"));
        AgentTests.WaitForSession(Send("POST", "/c9/session/backups?selection-sets=%5B%22%22%5D")!, Authorization);
        var selection = $"{{\"Include\":[[\"{docs.Replace("/", "\",\"")}\"]],\"Exclude\":[]}}";
        var restored = Directory.CreateDirectory(Path.Combine(home, "restored")).FullName;
        // Sets the restore folder's Unix mode before the agent writes into it.
        File.SetUnixFileMode(restored, (UnixFileMode)0x1FF);
        // The location query sends the restore to this folder instead of the original place; docs
        // is recreated beneath it.
        AgentTests.WaitForSession(Send("POST", $"/c9/session/restore?location={Uri.EscapeDataString(restored)}", selection)!, Authorization);
        AssertSameFiles(Path.Combine(restored, "docs"));
        // to a WebDAV location, whose collections the file system creates
        AgentTests.WaitForSession(Send("POST", $"/c9/session/restore?location={Uri.EscapeDataString($"http://localhost:{webDav.Port}/back")}", selection)!, Authorization);
        // Reading the restored files straight from the share's disk folder shows that the
        // collections were created over WebDAV.
        AssertSameFiles(Path.Combine(share, "back", "docs"));
        // the server refuses a wrong password: the entry's information fails with the file system's security error
        SetCredential("wrong");
        // Asks for the exception's details in a header, so that the next assertion can check they
        // are left out.
        var information = Send("GET", $"/c9/file/local/{docs}/information", headers: "X-GalrozaOne-Include-Exception: true\r\n")!;
        Assert.StartsWith("HTTP/1.1 500", information);
        // a release build keeps the exception's details to itself, whatever header the client sends
        Assert.DoesNotContain("X-GalrozaOne-Exception: ", information);
    }
}
