using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Text;

namespace GalrozaOne.Http.Security;

/// <summary>
/// A challenge of a "WWW-Authenticate" header: a scheme name and its parameters,
/// e.g. <c>SCRAM-SHA-256 realm="x", data=abc</c>.
/// </summary>
/// <param name="Name">The authentication scheme.</param>
/// <param name="Parameters">The parameters (values unquoted).</param>
public sealed record WwwAuthenticateChallenge(string Name, ImmutableDictionary<string, string> Parameters)
{
    /// <summary>
    /// Parses the challenges of "WWW-Authenticate" headers (whole or already split on commas).
    /// A part that starts with a name followed by a blank starts a challenge; the parts "key=value" after it are its parameters.
    /// </summary>
    /// <param name="headers">The header values.</param>
    public static IEnumerable<WwwAuthenticateChallenge> Parse(IEnumerable<string> headers)
    {
        string? name = null;
        var parameters = ImmutableDictionary.CreateBuilder<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var part in headers.SelectMany(SplitOutsideQuotes).Select(p => p.Trim()).Where(p => p.Length > 0))
        {
            var blank = part.IndexOf(' ');
            var equal = part.IndexOf('=');
            var startsChallenge = equal < 0 || (blank > 0 && blank < equal);
            var parameter = part;
            if (startsChallenge)
            {
                if (name != null)
                    yield return new WwwAuthenticateChallenge(name, parameters.ToImmutable());
                parameters.Clear();
                name = blank > 0 ? part[..blank] : part;
                parameter = blank > 0 ? part[(blank + 1)..].Trim() : "";
            }
            if (parameter.Length > 0)
            {
                var separator = parameter.IndexOf('=');
                if (separator < 0)
                    parameters[parameter] = "";
                else
                    parameters[parameter[..separator].Trim()] = Unquote(parameter[(separator + 1)..].Trim());
            }
        }
        if (name != null)
            yield return new WwwAuthenticateChallenge(name, parameters.ToImmutable());
    }

    private static IEnumerable<string> SplitOutsideQuotes(string header)
    {
        var part = new StringBuilder();
        var quoted = false;
        for (var index = 0; index < header.Length; index++)
        {
            var c = header[index];
            if (c == '"')
                quoted = !quoted;
            else if (c == '\\' && quoted && index + 1 < header.Length)
            {
                part.Append(c).Append(header[++index]);
                continue;
            }
            else if (c == ',' && !quoted)
            {
                yield return part.ToString();
                part.Clear();
                continue;
            }
            part.Append(c);
        }
        yield return part.ToString();
    }

    private static string Unquote(string value)
    {
        if (value.Length < 2 || value[0] != '"' || value[^1] != '"')
            return value;
        var unquoted = new StringBuilder();
        for (var index = 1; index < value.Length - 1; index++)
        {
            if (value[index] == '\\' && index + 1 < value.Length - 1)
                index++;
            unquoted.Append(value[index]);
        }
        return unquoted.ToString();
    }
}
