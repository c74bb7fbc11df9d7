/*
 * Integration tests against a backup server started as a separate process. Because xUnit builds a
 * new class instance per test, each test gets its own process, data folder and reseller account.
 * Clients accept the server's invalid certificate and retry calls for up to 30 seconds. Services
 * are reached through AsService. The cases cover account creation and login with a data-block
 * round trip, failure when no server holds online storage, and paging of the log.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using GalrozaOne.Core.Log;
using GalrozaOne.Core.Objects.Network;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Core.Objects.Storage;
using GalrozaOne.Core.Security.Keyrings;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Exceptions;
using GalrozaOne.Log;
using GalrozaOne.Reflection;
using GalrozaOne.Security.Certificates;
using GalrozaOne.Security.Secret;
using GalrozaOne.Server;
using GalrozaOne.Server.Client;
using GalrozaOne.Server.Client.Http;
using GalrozaOne.Server.Client.Unified;
using GalrozaOne.Server.Objects;
using GalrozaOne.Utility;
using Xunit;

namespace GalrozaOne.Tests.Core;

public class BackupServerClientTests : IDisposable
{
    /// <summary>
    /// Dispose stops the server process before deleting this folder, so the process is no longer
    /// using it.
    /// </summary>
    private readonly string data = Directory.CreateTempSubdirectory("galroza-server-").FullName;
    private readonly StandInProcess server;
    private readonly int port;

    public BackupServerClientTests()
    {
        // the backup-server stand-in, holding a reseller account
        server = new StandInProcess("GalrozaOne.Stubs.BackupServer", "Backup server stand-in listening", "--data", data, "--account", "reseller:secret");
        // Every client connects to this port on the loopback address.
        port = server.Port;
    }

    public void Dispose()
    {
        server.Dispose();
        Directory.Delete(data, true);
    }

    [Fact]
    public void TheClientCreatesAnAccountLogsInAndReadsBackADataBlockAndAWrongPasswordIsRefused()
    {
        var parameters = new PrilanixClientParameters { AllowInvalidCertificate = true, RetryTimeout = 30.Seconds() };
        var nodes = new ServerNodes(new[] { ServerNode.FromServerName("127.0.0.1:" + port) });
        var key = new AuthenticationKey(Encoding.UTF8.GetBytes("pw"), "Password");
        var name = AccountName.FromLocalFullName("reseller-customer");
        // Logged in as the reseller named on the server's command line, this client creates the
        // customer account as a descendant.
        using (var reseller = PrilanixApi9Client.Create(new PrilanixApi9ClientParameters(new CoreAuthenticationKey("reseller", new AuthenticationKey("secret")), nodes), parameters))
        {
            // The server's certificate is passed with the customer's key in the InSecret wrapper
            // given to CreateDescendant3.
            var certificate = X509CertificateSerializer.FromCert(reseller.AsService<ISecurityPrilanixApi9>().GetCertificate());
            reseller.AsService<IAdministrationPrilanixApi9>().CreateDescendant3(new AccountCreation(new KeyringsPair(key, null, true, true), false, nodes, null, null, new InSecret<AuthenticationKey>(key, certificate)), name);
        }

        // Logging in with the customer's password must load the account. The final assertion
        // expects null for a wrong password.
        var account = PrilanixApi9Client.TryLoadCoreAccount(nodes.ToArray(), name, key, parameters);
        Assert.NotNull(account);
        // The (byte) cast wraps, so the 10,000 bytes repeat 0 to 255.
        var block = Enumerable.Range(0, 10_000).Select(i => (byte)i).ToArray();
        using (var client = PrilanixApi9Client.Create(account, nodes, parameters))
        using (var fileSystem = client.TryOpenFileSystem("/s9/{account}/storage", name))
        {
            fileSystem.Write(EntryPath.Relative("blocks", "block-1"), block);
            Assert.Equal(block, fileSystem.Read(EntryPath.Relative("blocks", "block-1")));
        }

        Assert.Null(PrilanixApi9Client.TryLoadCoreAccount(nodes.ToArray(), name, new AuthenticationKey(Encoding.UTF8.GetBytes("nope"), "Password"), parameters));
    }

    [Fact]
    public void OpeningOnlineStorageWhereNoServerOpensItFailsInsteadOfGivingNoFileSystem()
    {
        var parameters = new PrilanixClientParameters { AllowInvalidCertificate = true, RetryTimeout = 30.Seconds() };
        // ProgramTestHelpers.CreateCustomer sets up the shared test customer on this server and
        // returns the nodes used to reach it.
        var nodes = ProgramTestHelpers.CreateCustomer(port, parameters);
        var account = PrilanixApi9Client.TryLoadCoreAccount(nodes.ToArray(), ProgramTestHelpers.Customer, ProgramTestHelpers.CustomerKey, parameters)!;

        // an account with no server to hold its storage
        Assert.Throws<FileSystem9ConnectionException>(() => account.OpenStorage(new ServerNodes(Array.Empty<ServerNode>()), StorageDescriptor9.Online(), parameters, out _, null, null, out _));
    }

    [Fact]
    public void APageOfTheLogTakesItsSkipAndLimitOverAllKindsInTimeOrder()
    {
        var parameters = new PrilanixClientParameters { AllowInvalidCertificate = true, RetryTimeout = 30.Seconds() };
        var nodes = ProgramTestHelpers.CreateCustomer(port, parameters);
        var account = PrilanixApi9Client.TryLoadCoreAccount(nodes.ToArray(), ProgramTestHelpers.Customer, ProgramTestHelpers.CustomerKey, parameters)!;
        // Whole seconds, an hour back, so comparing Unix seconds below is exact.
        var start = DateTimeOffset.FromUnixTimeSeconds(DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 3600);
        using var client = PrilanixApi9Client.Create(account, nodes, parameters);
        var data = client.AsService<IDataPrilanixApi9>();
        // a session's log, its lines alternately of the default and of the details kind
        data.WriteData(Enumerable.Range(0, 6).Select(i => CoreEvent9.TransferAssessmentStartBackupContinuous.GetLog9Entry()
            .WithTime(start + i.Minutes()).WithKind(i % 2 == 0 ? Log9Kind.Default : Log9Kind.Details)).ToArray());

        // the agent's log page (no kind): the second and third lines
        var page = data.GetPagedData(skip: 1, limit: 2).Select(e => e.Time.ToUnixTimeSeconds()).ToArray();

        // Six lines are written one minute apart, with i even as default and i odd as details.
        // Skip 1 and limit 2 over all kinds pick i = 1 and i = 2, at +1 and +2 minutes. Paging
        // within one kind would instead give other lines, such as i = 2 and i = 4 for default.
        Assert.Equal(new[] { (start + 1.Minutes()).ToUnixTimeSeconds(), (start + 2.Minutes()).ToUnixTimeSeconds() }, page);
    }
}
