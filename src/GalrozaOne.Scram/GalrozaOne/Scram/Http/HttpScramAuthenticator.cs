/*
 * Base for the HTTP SCRAM authenticators. It holds the "SCRAM-" scheme prefix and a logger that
 * defaults to Logger.Default, and it parses header lines into case-insensitive name/value
 * dictionaries. Get returns the values of the first line that GetValues accepts, and without an
 * algorithm header every line is accepted.
 */
using System.Collections.Immutable;
using GalrozaOne.Scram.Log;

namespace GalrozaOne.Scram.Http;

public class HttpScramAuthenticator
{
    protected const string AuthenticationTypePrefix = "SCRAM-";

    private readonly Logger _logger;

    protected HttpScramAuthenticator(Logger? logger = null)
    {
        _logger = logger ?? Logger.Default;
    }

    protected Logger Logger => _logger;

    protected static ImmutableDictionary<string, string>? Get(IEnumerable<string> headerLines, out string? algorithm, string? algorithmHeader)
    {
        foreach (var headerLine in headerLines)
        {
            var data = GetValues(headerLine, out algorithm, algorithmHeader);
            if (data == null)
                continue;
            return data;
        }
        algorithm = null;
        return null;
    }

    private static ImmutableDictionary<string, string>? GetValues(string header, out string? algorithm, string? algorithmHeader)
    {
        algorithm = null;
        if (algorithmHeader != null)
        {
            if (!header.StartsWith(algorithmHeader))
                return null;
            var next = header.IndexOf(' ');
            if (next < 0)
                return null;
            // With prefix "SCRAM-", "SCRAM-SHA-256 realm=x" gives algorithm "SHA-256" and leaves
            // "realm=x" to parse.
            algorithm = header[algorithmHeader.Length..next];
            header = header[(next + 1)..];
        }            
        var elementValues = header.Split(',', StringSplitOptions.RemoveEmptyEntries);
        return elementValues.Select(_ =>
        {
            var p = _.IndexOf('=');
            if (p < 0)
                return (_.Trim(), (string?)null);
            // Splitting at the first '=' keeps base64 padding, so "data=YWJj==" yields the value
            // "YWJj==". Pieces with no '=' are dropped.
            return (_[..p].Trim(), (string?)_[(p + 1)..].Trim().Trim('"'));
        }).Where(_ => _.Item2 != null).ToImmutableDictionary(_ => _.Item1, _ => _.Item2!, StringComparer.OrdinalIgnoreCase);
    }
}
