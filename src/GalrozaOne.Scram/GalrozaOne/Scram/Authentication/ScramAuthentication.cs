/*
 * Base class for SCRAM services. It gives subclasses a logger, falling back to the default when
 * none is passed. It also builds the auth message: the client-first bare part and the server-first
 * and client-final texts, joined by commas and encoded as UTF-8 bytes.
 */
using System.Collections.Immutable;
using System.Security.Cryptography;
using System.Text;
using GalrozaOne.Scram.Log;

namespace GalrozaOne.Scram.Authentication;

/// <summary>
/// SCRAM authentication service
/// </summary>
public class ScramAuthentication
{
    private readonly Logger _logger;

    protected ScramAuthentication(Logger? logger = null)
    {
        _logger = logger ?? Logger.Default;
    }

    protected Logger Logger => _logger;

    protected static byte[] GetAuthMessage(ScramData clientFirstMessage, ScramData serverFirstMessage,
        ScramData clientFinalMessage)
    {
        var authMessage =
            clientFirstMessage.Bare + "," +
            serverFirstMessage.Literal + "," +
            clientFinalMessage.Literal;
        return Encoding.UTF8.GetBytes(authMessage);
    }
}
