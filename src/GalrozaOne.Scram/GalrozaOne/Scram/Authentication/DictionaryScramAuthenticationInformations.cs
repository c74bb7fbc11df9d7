/*
 * Serves SCRAM authentication data for one user, keyed by algorithm name. The constructor
 * normalizes each entry's algorithm name through the factory. It stores the entries in an
 * immutable dictionary whose comparer normalizes lookup keys the same way, so names written
 * differently but mapped alike by the factory find the same entry. Requests for any other user get
 * an empty dictionary.
 */
using System.Collections.Immutable;

namespace GalrozaOne.Scram.Authentication;

/// <summary>
/// An implementation of <see cref="IScramAuthenticationInformations"/> using a dictionary
/// </summary>
public class DictionaryScramAuthenticationInformations : IScramAuthenticationInformations
{
    private readonly string _user;
    private readonly ImmutableDictionary<string, IScramAuthenticationInformation> _securityInformations;

    public DictionaryScramAuthenticationInformations(string user, IEnumerable<IScramAuthenticationInformation> informations, IScramFactory? scramFactory = null)
    {
        _user = user;
        scramFactory ??= ScramFactory.Default;
        // ToImmutableDictionary throws ArgumentException if two entries normalize to the same
        // algorithm name.
        _securityInformations = informations.ToImmutableDictionary(si => scramFactory.GetAlgorithmName(si.AlgorithmName), new AlgorithmNameComparer(scramFactory));
    }

    public ImmutableDictionary<string, IScramAuthenticationInformation> GetAuthenticationInformation(string user)
    {
        // Ordinal comparison, so any other spelling or case of the user name gets the empty
        // dictionary.
        if (user == _user)
            return _securityInformations;
        return ImmutableDictionary<string, IScramAuthenticationInformation>.Empty;
    }

    private sealed class AlgorithmNameComparer : IEqualityComparer<string>
    {
        private readonly IScramFactory _scramFactory;

        public AlgorithmNameComparer(IScramFactory scramFactory)
        {
            _scramFactory = scramFactory;
        }

        public bool Equals(string? x, string? y) => GetName(x) == GetName(y);

        public int GetHashCode(string x) => GetName(x)?.GetHashCode() ?? 3;

        private string? GetName(string? name) => name == null ? null : _scramFactory.GetAlgorithmName(name);
    }
}
