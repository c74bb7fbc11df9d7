/*
 * Runs a full SCRAM SHA-256 exchange between client and server authenticators in memory and checks
 * the step each side ends on, for a matching password, a user name with a non-ASCII letter and a
 * wrong password.
 */
using GalrozaOne.Scram.Authentication;
using Xunit;

namespace GalrozaOne.Tests.Http;

public class ScramTests
{
    private static (ScramServerSessionStep server, ScramClientSessionStep client) Exchange(string storedPassword, string givenPassword, string user = "alice")
    {
        var algorithms = ScramFactory.Default.GetAlgorithms("SHA-256");
        // The server's stored information is derived from storedPassword with a fixed salt and
        // 4096 iterations; the client later proves givenPassword against it.
        var stored = new ScramClientAuthentication(algorithms).ComputeAuthenticationInformation(new ScramCredential(user, storedPassword), "salt-salt"u8, 4096);
        var server = new ScramServerAuthenticator(new DictionaryScramAuthenticationInformations(user, new[] { stored }), algorithms);
        var client = new ScramClientAuthenticator(algorithms, new ScramCredential(user, givenPassword));

        ScramClientSession? clientSession = null;
        var serverSession = new ScramServerSession();
        // A null input with a null session makes the client produce its first message and create
        // its session.
        var message = client.Process(null, ref clientSession);
        // each message goes as it is sent, base64, the first one with its GS2 header
        for (var first = true; message != null; first = false)
        {
            var answer = server.Process(ScramData.FromData(message.LiteralBase64, first)!, ref serverSession);
            // The exchange ends when the server gives no answer; otherwise the server's answer
            // goes back to the client, whose reply may be null and so end the loop.
            message = answer == null ? null : client.Process(ScramData.FromData(answer.LiteralBase64, false), ref clientSession);
        }
        // clientSession was set by the first client call, so it is not null here.
        return (serverSession.Step, clientSession!.Step);
    }

    [Fact]
    public void TheRightPasswordAuthenticatesBothSides()
    {
        Assert.Equal((ScramServerSessionStep.Authenticated, ScramClientSessionStep.Authenticated), Exchange("secret", "secret"));
    }

    [Fact]
    public void AUserNameWithAnAccentAuthenticatesBothSides()
    {
        Assert.Equal((ScramServerSessionStep.Authenticated, ScramClientSessionStep.Authenticated), Exchange("secret", "secret", "zoë"));
    }

    [Fact]
    public void AWrongPasswordIsRefusedByTheServer()
    {
        // Only the server's step is checked, since the server is the side that refuses the proof.
        Assert.Equal(ScramServerSessionStep.NotAuthenticated, Exchange("secret", "guess").server);
    }
}
