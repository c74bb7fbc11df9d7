using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using GalrozaOne.Core.Objects.Network;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Core.Security.Keyrings;
using GalrozaOne.Reflection;
using GalrozaOne.Security;
using GalrozaOne.Security.Certificates;
using GalrozaOne.Security.Secret;
using GalrozaOne.Server;
using GalrozaOne.Server.Client;
using GalrozaOne.Server.Client.Http;
using GalrozaOne.Server.Client.Unified;
using GalrozaOne.Server.Objects;
using GalrozaOne.Tests.Programs;
using Xunit;

namespace GalrozaOne.Tests;

/// <summary>What the program tests share: a customer account on the backup-server stand-in, and a program run apart.</summary>
internal static class ProgramTestHelpers
{
    public static readonly AccountName Customer = AccountName.FromLocalFullName("reseller-customer")!;

    public static readonly AuthenticationKey CustomerKey = new(Encoding.UTF8.GetBytes("pw"), "Password");

    /// <summary>
    /// Has the reseller (reseller:secret) of the backup-server stand-in on <paramref name="port"/> create the customer
    /// reseller-customer (password pw, keyrings included); gives the server's nodes.
    /// </summary>
    public static ServerNodes CreateCustomer(int port, PrilanixClientParameters parameters)
    {
        var nodes = new ServerNodes(new[] { ServerNode.FromServerName("127.0.0.1:" + port) });
        using var reseller = PrilanixApi9Client.Create(new PrilanixApi9ClientParameters(new CoreAuthenticationKey("reseller", new AuthenticationKey("secret")), nodes), parameters);
        var certificate = X509CertificateSerializer.FromCert(reseller.AsService<ISecurityPrilanixApi9>().GetCertificate());
        reseller.AsService<IAdministrationPrilanixApi9>().CreateDescendant3(
            new AccountCreation(new KeyringsPair(CustomerKey, null, true, true), false, nodes, null, null, new InSecret<AuthenticationKey>(CustomerKey, certificate)),
            Customer);
        return nodes;
    }

    /// <summary>
    /// How to start `dotnet <paramref name="assemblyName"/>.dll` with its configuration and data folders under
    /// <paramref name="home"/> (HOME, XDG_CONFIG_HOME and TMPDIR, which the code reads for a user other than root): as
    /// root, it runs as nobody, with a /dev/shm of its own and the test's bin folder seen at home/bin (whatever rights
    /// the folders above it give).
    /// </summary>
    public static ProcessStartInfo IsolatedStartInfo(string assemblyName, string home, string arguments)
    {
        var root = Environment.UserName == "root";
        var bin = root ? Path.Combine(home, "bin") : AppContext.BaseDirectory;
        Directory.CreateDirectory(Path.Combine(home, "config", "galroza.one"));
        Directory.CreateDirectory(Path.Combine(home, "tmp"));
        Directory.CreateDirectory(bin);
        foreach (var path in Directory.GetFileSystemEntries(home, "*", SearchOption.AllDirectories).Append(home))
            File.SetUnixFileMode(path, (UnixFileMode)0x1FF);
        var command = $"exec dotnet '{Path.Combine(bin, assemblyName + ".dll")}' {arguments}";
        var startInfo = new ProcessStartInfo(root ? "unshare" : "sh") { RedirectStandardOutput = true, UseShellExecute = false };
        var apart = $"mount -t tmpfs none /dev/shm && mount --bind '{AppContext.BaseDirectory}' '{bin}' && exec setpriv --reuid=65534 --regid=65534 --clear-groups sh -c \"$0\"";
        foreach (var argument in root ? new[] { "-m", "sh", "-c", apart, command } : new[] { "-c", command })
            startInfo.ArgumentList.Add(argument);
        startInfo.Environment["HOME"] = home;
        startInfo.Environment["XDG_CONFIG_HOME"] = Path.Combine(home, "config");
        startInfo.Environment["TMPDIR"] = Path.Combine(home, "tmp");
        startInfo.Environment["NTP_SERVER"] = "127.0.0.1";
        return startInfo;
    }
    /// <summary>
    /// Starts the backup-server stand-in (its data in home/server) with the customer, then the agent as the engine starts
    /// it, pointed at that server (<paramref name="environment"/> adds its own variables), set up with the customer.
    /// </summary>
    public static Process StartAgentWithCustomer(string home, out StandInProcess server, Action<ProcessStartInfo>? environment = null)
    {
        server = new StandInProcess("GalrozaOne.Stubs.BackupServer", "Backup server stand-in listening", "--data", Path.Combine(home, "server"), "--account", "reseller:secret");
        CreateCustomer(server.Port, new PrilanixClientParameters { AllowInvalidCertificate = true });
        Directory.CreateDirectory(Path.Combine(home, "config", "galroza.one"));
        File.WriteAllText(Path.Combine(home, "config", "galroza.one", "Agent.conf"), $"Configuration.Servers=127.0.0.1:{server.Port}\nNetwork.AllowInvalidCertificate=true\n");
        var startInfo = IsolatedStartInfo("GalrozaOne.Agent", home, $"--parent-pid={Environment.ProcessId}");
        environment?.Invoke(startInfo);
        var agent = Process.Start(startInfo)!;
        agent.BeginOutputReadLine();
        for (var attempt = 0; attempt < 240 && AgentTests.Send(11, "GET", "/a9/status") == null; attempt++)
            Thread.Sleep(500);
        AgentTests.Send(20, "POST", "/setup", "username=reseller%3Ecustomer&password=pw");
        return agent;
    }

    /// <summary>Sets the credential of <paramref name="resource"/> through the core API, sealed with the session's certificate as the engine sends it.</summary>
    public static string? SetCredential(string resource, string userName, string password, string authorization)
    {
        var answer = AgentTests.Send(41, "GET", "/c9/information/session/certificate", headers: authorization)!;
        var certificate = X509CertificateUtility.FromBase64Line(answer[(answer.IndexOf("\r\n\r\n", StringComparison.Ordinal) + 4)..].Trim().Trim('"'))!;
        var secret = new InSecret<SerializableNetworkCredential>(new SerializableNetworkCredential(userName, password), certificate);
        var body = $"{{\"Key\":\"{System.Convert.ToBase64String(secret.EncryptedKey)}\",\"Data\":\"{System.Convert.ToBase64String(secret.EncryptedData)}\"}}";
        return AgentTests.Send(41, "PUT", $"/c9/file/local/{resource}/credential", body, "application/json", authorization);
    }
}
