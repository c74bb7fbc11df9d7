using GalrozaOne.Scram.Authentication;
using Xunit;

namespace GalrozaOne.Tests.Http;

public class ScramTests
{
    private static (ScramServerSessionStep server, ScramClientSessionStep client) Exchange(string storedPassword, string givenPassword)
    {
        var algorithms = ScramFactory.Default.GetAlgorithms("SHA-256");
        var stored = new ScramClientAuthentication(algorithms).ComputeAuthenticationInformation(new ScramCredential("alice", storedPassword), "salt-salt"u8, 4096);
        var server = new ScramServerAuthenticator(new DictionaryScramAuthenticationInformations("alice", new[] { stored }), algorithms);
        var client = new ScramClientAuthenticator(algorithms, new ScramCredential("alice", givenPassword));

        ScramClientSession? clientSession = null;
        var serverSession = new ScramServerSession();
        var message = client.Process(null, ref clientSession);
        while (message != null)
        {
            var answer = server.Process(message, ref serverSession);
            message = answer == null ? null : client.Process(answer, ref clientSession);
        }
        return (serverSession.Step, clientSession!.Step);
    }

    [Fact]
    public void TheRightPasswordAuthenticatesBothSides()
    {
        Assert.Equal((ScramServerSessionStep.Authenticated, ScramClientSessionStep.Authenticated), Exchange("secret", "secret"));
    }

    [Fact]
    public void AWrongPasswordIsRefusedByTheServer()
    {
        Assert.Equal(ScramServerSessionStep.NotAuthenticated, Exchange("secret", "guess").server);
    }
}
