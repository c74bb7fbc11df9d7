/*
 * Runs the engine as a child `dotnet` process and checks what it prints and serves. It checks the
 * printed help and setup URL, installing, upgrading and removing a service, the status page,
 * forwarding of agent requests, and account setup against a backup server process. Each test gets
 * a free loopback port, passed to the engine through the environment. Tests that need
 * configuration and data apart from the machine start the engine under a temporary home and delete
 * that home in a finally block. The engine and its agents are killed as a process tree there too.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using GalrozaOne.Core.Http;
using GalrozaOne.Core.Objects.Network;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Core.Security.Keyrings;
using GalrozaOne.Reflection;
using GalrozaOne.Security.Certificates;
using GalrozaOne.Security.Cryptography.Signature;
using GalrozaOne.Security.Secret;
using GalrozaOne.Server;
using GalrozaOne.Server.Client;
using GalrozaOne.Server.Client.Http;
using GalrozaOne.Server.Client.Unified;
using GalrozaOne.Server.Objects;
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
    /// <summary>
    /// Asks the operating system for an unused port by binding a listener to port 0 and reading
    /// back the port it was given. The listener is stopped at once so the engine can bind that
    /// port.
    /// </summary>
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
        // UseShellExecute must be false for standard output to be redirected and for the
        // Environment entries set in Start to reach the child.
        var startInfo = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, UseShellExecute = false };
        // The engine assembly is looked up beside the test assembly, so it must be copied to the
        // test output directory.
        startInfo.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "GalrozaOne.Engine.dll"));
        foreach (var argument in arguments)
            startInfo.ArgumentList.Add(argument);
        return Start(startInfo, port);
    }

    /// <summary>
    /// Both the plain and the isolated start paths come through here, so every engine run gets the
    /// test's port and a loopback NTP server.
    /// </summary>
    private static Process Start(ProcessStartInfo startInfo, int port)
    {
        // The engine reads its HTTP port from this variable; SetupUrlNamesTheConfiguredPort checks
        // that the value comes back in the printed URL.
        startInfo.Environment["GalrozaOneEngineHttpPort"] = port.ToString();
        startInfo.Environment["NTP_SERVER"] = "127.0.0.1";
        return Process.Start(startInfo)!;
    }

    /// <summary>
    /// Runs a command that ends by itself and returns all it printed; a run that takes longer than
    /// two minutes fails the test.
    /// </summary>
    private static string RunEngine(int port, params string[] arguments)
    {
        using var engine = StartEngine(port, arguments);
        // Standard output is read to its end before waiting, so the child never blocks on a full
        // pipe while the test waits for it to exit.
        var output = engine.StandardOutput.ReadToEnd();
        Assert.True(engine.WaitForExit(120_000));
        return output;
    }

    [Fact]
    public void HelpListsTheServiceOptions()
    {
        var output = RunEngine(FreePort(), "--help");
        // Each option must appear somewhere in the help text; their order and wording around them
        // are not checked.
        foreach (var option in new[] { "--install", "--uninstall", "--service-name=<value>", "--setup-url", "--is-cloud" })
            Assert.Contains(option, output);
    }

    [Fact]
    public void SetupUrlNamesTheConfiguredPort()
    {
        var port = FreePort();
        Assert.Contains($"http://localhost:{port}/setup", RunEngine(port, "--setup-url"));
    }

    /// <summary>
    /// Needs rights to write /etc/init.d and /var/run, since the service script and pid file are
    /// looked for there.
    /// </summary>
    [Fact]
    public void InstallUpgradeUninstallRunAndRestartAndRemoveTheService()
    {
        const string name = "galroza-ci-engine";
        var port = FreePort();
        var pidFile = "/var/run/" + name + ".pid";
        RunEngine(port, "--install", "--service-name=" + name);
        var installed = File.Exists("/etc/init.d/" + name);
        // The pid is read after install so it can be compared with the one written after the
        // upgrade.
        var pid = File.Exists(pidFile) ? File.ReadAllText(pidFile) : null;
        RunEngine(port, "--upgrade", "--service-name=" + name);
        var restartedPid = File.Exists(pidFile) ? File.ReadAllText(pidFile) : null;
        // Uninstall runs before any assertion, so a failed check does not leave the service
        // installed on the machine.
        RunEngine(port, "--uninstall", "--service-name=" + name);
        Assert.True(installed);
        Assert.NotNull(pid);
        Assert.NotNull(restartedPid);
        // A different pid after --upgrade shows the service process was restarted rather than left
        // running.
        Assert.NotEqual(pid, restartedPid);
        Assert.False(File.Exists("/etc/init.d/" + name));
    }

    /// <summary>Starts the engine with its configuration and data under <paramref name="home"/>, apart.</summary>
    private static Process StartEngineIn(string home, int port, string arguments = "")
    {
        var startInfo = ProgramTestHelpers.IsolatedStartInfo("GalrozaOne.Engine", home, arguments);
        // the certificate of a backup-server stand-in started with its data in home/server is the one trusted
        startInfo.Environment["SSL_CERT_FILE"] = Path.Combine(home, "server", "server.pem");
        return Start(startInfo, port);
    }

    /// <summary>Waits for the service's status page, as the service starts; gives it, or null if it never answers.</summary>
    private static string? WaitForStatus(System.Net.Http.HttpClient client, int port)
    {
        // Up to 240 tries half a second apart, about two minutes of sleeping plus the time of each
        // request.
        for (var attempt = 0; attempt < 240; attempt++)
        {
            // A refused connection or a timeout surfaces from .Result as an AggregateException,
            // which means the service is not up yet; other exceptions end the wait.
            try { return client.GetStringAsync($"http://127.0.0.1:{port}/status").Result; }
            catch (AggregateException) { Thread.Sleep(500); }
        }
        return null;
    }

    [Fact]
    public void TheServiceAnswersStatusAndForwardsAgentRequestsToTheAgentItStarts()
    {
        var home = Directory.CreateTempSubdirectory("galroza-engine-").FullName;
        var port = FreePort();
        using var engine = StartEngineIn(home, port);
        // Reading output asynchronously keeps the redirected stdout drained while the test makes
        // requests, so the engine does not stall on writes.
        engine.BeginOutputReadLine();
        try
        {
            using var client = new System.Net.Http.HttpClient { Timeout = TimeSpan.FromMinutes(3) };
            Assert.Contains("Galroza One backup service", WaitForStatus(client, port));
            // the setup page is the agent's (the engine's own routes are /status, /a9/status, /, /s/ and /q)
            // (until the agent it starts listens, the engine has nothing to forward to)
            var response = client.GetAsync($"http://127.0.0.1:{port}/setup").Result;
            // Retries until /setup answers 200, with the same limit of about two minutes as
            // WaitForStatus.
            for (var attempt = 0; attempt < 240 && response.StatusCode != HttpStatusCode.OK; attempt++, Thread.Sleep(500))
                response = client.GetAsync($"http://127.0.0.1:{port}/setup").Result;
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            // A password input on the page shows it is the agent's setup form and not an engine
            // error page.
            Assert.Contains("name=\"password\"", response.Content.ReadAsStringAsync().Result);
        }
        finally
        {
            // Kill(true) ends the whole process tree, so the agent the engine started goes too and
            // the temporary home can be deleted.
            engine.Kill(true);
            engine.WaitForExit();
            Directory.Delete(home, true);
        }
    }

    [Fact]
    public void AnAgentThatEndsBeforeItWritesItsStatusLeavesTheServiceRunning()
    {
        var home = Directory.CreateTempSubdirectory("galroza-engine-").FullName;
        var port = FreePort();
        var startInfo = ProgramTestHelpers.IsolatedStartInfo("GalrozaOne.Engine", home, "");
        // an empty file in place of the agent's assembly: each agent that the engine starts ends at once
        startInfo.ArgumentList[3] = startInfo.ArgumentList[3].Replace("&& exec", $"&& mount --bind /dev/null '{home}/bin/GalrozaOne.Agent.dll' && exec");
        using var engine = Start(startInfo, port);
        engine.BeginOutputReadLine();
        try
        {
            // The short 30 second timeout lets the /setup request below fail in bounded time,
            // since no agent ever answers it.
            using var client = new System.Net.Http.HttpClient { Timeout = TimeSpan.FromSeconds(30) };
            Assert.NotNull(WaitForStatus(client, port));
            // the request waits for an agent that does not answer, while the agents started for it end
            Assert.ThrowsAny<AggregateException>(() => client.GetStringAsync($"http://127.0.0.1:{port}/setup").Result);
            // Both checks show that agents which exit at once do not take the service down; status
            // is still served afterwards.
            Assert.False(engine.HasExited);
            Assert.Contains("Galroza One backup service", client.GetStringAsync($"http://127.0.0.1:{port}/status").Result);
        }
        finally
        {
            engine.Kill(true);
            engine.WaitForExit();
            Directory.Delete(home, true);
        }
    }

    /// <summary>
    /// Creates the customer reseller-customer (password pw) on the backup-server stand-in and sets the agent of
    /// <paramref name="home"/> up with it through the engine's --account/--password; gives the agent's Agent.conf.
    /// </summary>
    private static string ConfigureCustomer(string home, StandInProcess server)
    {
        // The customer is created with invalid certificates allowed, because the backup server
        // presents its own certificate.
        ProgramTestHelpers.CreateCustomer(server.Port, new PrilanixClientParameters { AllowInvalidCertificate = true });
        var configuration = Path.Combine(home, "config", "galroza.one", "Agent.conf");
        Directory.CreateDirectory(Path.GetDirectoryName(configuration)!);
        // Written with "=" so the agent accepts the server's certificate; the engine rewrites the
        // file in its own "key: value" form, as the tests below check.
        File.WriteAllText(configuration, "Network.AllowInvalidCertificate=true\n");
        // the host given with the account becomes the servers override
        // and the configuration is copied to the account's file on the server, with no error
        Assert.DoesNotContain("Can’t create account", RunEngineIn(home, $"'--account=reseller>customer@127.0.0.1:{server.Port}' --password=pw"));
        return configuration;
    }

    private static string RunEngineIn(string home, string arguments)
    {
        // Each run gets its own free port, so successive runs in one test never contend for the
        // same one.
        using var engine = StartEngineIn(home, FreePort(), arguments);
        var output = engine.StandardOutput.ReadToEnd();
        Assert.True(engine.WaitForExit(120_000));
        return output;
    }

    [Fact]
    public void ACreationTokenOfTheBackupServerCreatesTheAccountThatTheAgentIsConfiguredWith()
    {
        var home = Directory.CreateTempSubdirectory("galroza-engine-").FullName;
        try
        {
            using var server = new StandInProcess("GalrozaOne.Stubs.BackupServer", "Backup server stand-in listening", "--data", Path.Combine(home, "server"), "--account", "reseller:secret", "--create-token", "reseller");
            const string printed = "Creation token for reseller: ";
            // Single makes the test fail unless the server printed exactly one creation-token
            // line; the token is the rest of that line.
            var token = server.Output.Single(l => l.StartsWith(printed))[printed.Length..];
            var configuration = Path.Combine(home, "config", "galroza.one", "Agent.conf");
            Directory.CreateDirectory(Path.GetDirectoryName(configuration)!);
            File.WriteAllText(configuration, $"Configuration.Servers=127.0.0.1:{server.Port}\nNetwork.AllowInvalidCertificate=true\n");
            // a token signed with another key is refused
            using (var otherKey = RSA.Create(2048))
            {
                // A token of the right form and purpose for reseller, valid for a day, but signed
                // with a fresh 2048-bit key the server does not know.
                var forged = JwToken.Create(AccountName.FromLocalFullName("reseller")!, DateTime.UtcNow.AddDays(1), "account creation", new()).ToJwt(SignatureAlgorithm.Create(otherKey));
                Assert.Contains("Can’t create account", RunEngineIn(home, $"--create-with-token={forged} '--account=reseller>other@127.0.0.1:{server.Port}' --password=pw2"));
            }
            // The refused creation must leave no account directory behind on the server.
            Assert.False(Directory.Exists(Path.Combine(home, "server", "accounts", "reseller-other")));
            Assert.Contains("created successfully", RunEngineIn(home, $"--create-with-token={token} '--account=reseller>newcustomer@127.0.0.1:{server.Port}' --password=pw2"));
            // The configuration was written as "Configuration.Servers=..." and is now read back in
            // the engine's "Account: ..." form, so the engine rewrote it after creating the
            // account.
            Assert.Contains("Account: reseller-newcustomer", File.ReadAllText(configuration));
            // the new account shares its key with the reseller whose token made it
            Assert.True(File.Exists(Path.Combine(home, "server", "accounts", "reseller-newcustomer", "share", "authkey", "reseller")));
        }
        finally
        {
            Directory.Delete(home, true);
        }
    }

    [Fact]
    public void AccountAndPasswordConfigureTheAgentWithAnAccountOfTheBackupServer()
    {
        var home = Directory.CreateTempSubdirectory("galroza-engine-").FullName;
        try
        {
            using var server = new StandInProcess("GalrozaOne.Stubs.BackupServer", "Backup server stand-in listening", "--data", Path.Combine(home, "server"), "--account", "reseller:secret");
            var written = File.ReadAllText(ConfigureCustomer(home, server));
            Assert.Contains("Account: reseller-customer", written);
            // The host and port from --account replaced any servers entry; the file began with
            // only the certificate setting.
            Assert.Contains($"Configuration.Servers: 127.0.0.1:{server.Port}", written);
        }
        finally
        {
            Directory.Delete(home, true);
        }
    }

    [Fact]
    public void AnAccountRefusedForItsPasswordLeavesTheAgentUnconfigured()
    {
        var home = Directory.CreateTempSubdirectory("galroza-engine-").FullName;
        try
        {
            using var server = new StandInProcess("GalrozaOne.Stubs.BackupServer", "Backup server stand-in listening", "--data", Path.Combine(home, "server"), "--account", "reseller-customer:pw");
            var configuration = Path.Combine(home, "config", "galroza.one", "Agent.conf");
            Directory.CreateDirectory(Path.GetDirectoryName(configuration)!);
            File.WriteAllText(configuration, "Network.AllowInvalidCertificate=true\n");
            Assert.Contains("Can’t create account", RunEngineIn(home, $"'--account=reseller>customer@127.0.0.1:{server.Port}' --password=wrong"));
            // The file is compared byte for byte with what was written, so a refused password must
            // leave the configuration untouched.
            Assert.Equal("Network.AllowInvalidCertificate=true\n", File.ReadAllText(configuration));
            // so the next --account is not taken for a second one
            Assert.DoesNotContain("Can’t create account", RunEngineIn(home, $"'--account=reseller>customer@127.0.0.1:{server.Port}' --password=pw"));
            Assert.Contains("Account: reseller-customer", File.ReadAllText(configuration));
        }
        finally
        {
            Directory.Delete(home, true);
        }
    }

    [Fact]
    public void RemoteUsersReachTheEngineThroughTheRelayOfTheAccountsBackupServer()
    {
        var home = Directory.CreateTempSubdirectory("galroza-engine-").FullName;
        try
        {
            using var server = new StandInProcess("GalrozaOne.Stubs.BackupServer", "Backup server stand-in listening", "--data", Path.Combine(home, "server"), "--account", "reseller:secret");
            ConfigureCustomer(home, server);
            using var engine = StartEngineIn(home, FreePort());
            engine.BeginOutputReadLine();
            try
            {
                // the engine polls the relay once its agent names it (within a minute of its start)
                using var client = new System.Net.Http.HttpClient(new System.Net.Http.HttpClientHandler { ServerCertificateCustomValidationCallback = (_, _, _, _) => true })
                    { Timeout = TimeSpan.FromMinutes(4) };
                // The request goes to the backup server, not the engine, under the account's name;
                // a "loaded" answer shows it travelled through the relay to the engine and back.
                var answer = client.GetStringAsync($"https://127.0.0.1:{server.Port}/remote/reseller-customer/q?load").Result;
                Assert.Contains("\"loaded\": true", answer);
            }
            finally
            {
                engine.Kill(true);
                engine.WaitForExit();
            }
        }
        finally
        {
            Directory.Delete(home, true);
        }
    }
}
