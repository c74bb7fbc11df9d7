using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using GalrozaOne.Net.Http;
using GalrozaOne.Security;
using GalrozaOne.Security.Certificates;
using GalrozaOne.Security.Secret;
using GalrozaOne.Server.Client.Http;
using MimeKit;
using Xunit;

namespace GalrozaOne.Tests.Programs;

/// <summary>The Azure plug-in's mail part run by the agent, as the engine asks it, against the Graph and backup-server stand-ins.</summary>
[Collection(nameof(AgentTests))]
public class MailAgentTests : IDisposable
{
    private const string Tenant = "5f0c6d1e-0000-4000-8000-000000000001";
    private const string Authorization = "X-GalrozaOne-Authorized-Account: reseller-customer\r\n";
    private readonly string home = Directory.CreateTempSubdirectory("galroza-mail-").FullName;
    private readonly StandInProcess graph;
    private readonly StandInProcess server;
    private readonly Process agent;

    public MailAgentTests()
    {
        Directory.CreateDirectory(Path.Combine(home, "graph", "alice@contoso.test"));
        // The --data folder holds alice's user entry; messages live apart, under the --mail
        // folder.
        graph = new StandInProcess("GalrozaOne.Stubs.GraphServer", "Graph stand-in on", "--data", Path.Combine(home, "graph"), "--mail", Path.Combine(home, "mail"));
        // the server's global values that the plug-in asks for in a session (its application's client ID and secret)
        Directory.CreateDirectory(Path.Combine(home, "server", "configuration"));
        File.WriteAllText(Path.Combine(home, "server", "configuration", "AzureClientID"), "galroza-test-client");
        File.WriteAllText(Path.Combine(home, "server", "configuration", "AzureSecretID"), "galroza-test-secret");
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
    /// Unlike the other tests' helpers, this one returns the response as non-null, because every
    /// caller inspects it.
    /// </summary>
    private static string Send(string method, string path, string? body = null)
        => AgentTests.Send(41, method, path, body, "application/json", Authorization)!;

    /// <summary>Writes a message of the mailbox (with an attachment when one is given) as the Graph stand-in keeps it.</summary>
    private void WriteMessage(string folder, string subject, string text, byte[]? attachment = null)
    {
        // The date is fixed so that it reads the same before and after the restore; the message ID
        // is unique so that each message can be told apart in the comparison.
        var message = new MimeMessage { Subject = subject, MessageId = $"{Guid.NewGuid():N}@contoso.test", Date = new DateTimeOffset(2026, 12, 7, 10, 0, 0, TimeSpan.Zero) };
        message.From.Add(new MailboxAddress("Bob", "bob@contoso.test"));
        message.To.Add(new MailboxAddress("Alice", "alice@contoso.test"));
        var body = new BodyBuilder { TextBody = text };
        if (attachment != null)
            body.Attachments.Add("plan.bin", attachment);
        message.Body = body.ToMessageBody();
        // Each message gets a fresh random file name inside its folder's directory, which is
        // created on first use.
        message.WriteTo(Path.Combine(Directory.CreateDirectory(Path.Combine(home, "mail", "alice@contoso.test", folder)).FullName, $"{Guid.NewGuid():N}.eml"));
    }

    /// <summary>The mailbox's messages: folder, subject, message ID, text and attachments (name and content), in order.</summary>
    private string[] ReadMailbox()
    {
        // Files are found under every subfolder, so nested folders count too.
        var mailbox = Path.Combine(home, "mail", "alice@contoso.test");
        return Directory.GetFiles(mailbox, "*.eml", SearchOption.AllDirectories).Select(file =>
        {
            var message = MimeMessage.Load(file);
            var attachments = message.Attachments.OfType<MimePart>().Select(part =>
            {
                using var content = new MemoryStream();
                part.Content.DecodeTo(content);
                // An attachment is reduced to its file name and the SHA-256 hex of its decoded
                // content, e.g. "plan.bin:3A7F…", so that large binaries compare by content.
                return $"{part.FileName}:{System.Convert.ToHexString(SHA256.HashData(content.ToArray()))}";
            });
            // The line keeps the folder relative to the mailbox, e.g. "Inbox", not the file name,
            // because restored messages need not land under the same .eml names.
            return $"{Path.GetRelativePath(mailbox, Path.GetDirectoryName(file)!)}|{message.Subject}|{message.MessageId}|{message.TextBody.Trim()}|{string.Join(",", attachments)}";
        }).Order(StringComparer.Ordinal).ToArray();
    }

    [Fact]
    public void AUsersMailboxIsListedBackedUpAndRestoredThroughTheAgent()
    {
        WriteMessage("Inbox", "Quarterly plan", "See the plan attached.", RandomNumberGenerator.GetBytes(100_000));
        WriteMessage("Inbox", "Lunch", "Noon?");
        WriteMessage("Projects", "Kick-off", "Monday at nine.");
        // Captured before any backup, so the final comparison is against the seeded state.
        var original = ReadMailbox();
        Assert.StartsWith("HTTP/1.1 20", ProgramTestHelpers.SetCredential($"{Tenant}/outlook", Tenant, "", Authorization));

        var mailbox = $"{Tenant}/outlook/alice@contoso.test";
        var folders = Send("GET", $"/c9/file/local/{mailbox}/children");
        Assert.Contains("\"Inbox\"", folders);
        Assert.Contains("\"Projects\"", folders);
        // A message is listed by a name that starts with its subject followed by " <".
        Assert.Contains("\"Lunch <", Send("GET", $"/c9/file/local/{mailbox}/Inbox/children"));
        // a mailbox that the tenant does not have lists nothing (the core API answers an empty list for a path it can't list)
        var missing = Send("GET", $"/c9/file/local/{Tenant}/outlook/nobody@contoso.test/children");
        Assert.StartsWith("HTTP/1.1 200", missing);
        // With no "Name" key in the body, the listing holds no entries.
        Assert.DoesNotContain("\"Name\"", missing);

        Assert.StartsWith("HTTP/1.1 201", Send("PUT", $"/c9/file/selection/{mailbox}?include=%5B%22%22%5D&exclude=%5B%5D"));
        AgentTests.WaitForSession(Send("POST", "/c9/session/backups?selection-sets=%5B%22%22%5D"), Authorization);
        // Only the folders are deleted; the mailbox directory itself stays, so the restore has to
        // recreate Inbox and Projects with their messages.
        foreach (var folder in Directory.GetDirectories(Path.Combine(home, "mail", "alice@contoso.test")))
            Directory.Delete(folder, true);
        var selection = $"{{\"Include\":[[\"{mailbox.Replace("/", "\",\"")}\"]],\"Exclude\":[]}}";
        AgentTests.WaitForSession(Send("POST", "/c9/session/restore", selection), Authorization);
        // Array equality covers folder, subject, message ID, text and attachment hashes for all
        // three messages.
        Assert.Equal(original, ReadMailbox());
    }
}
