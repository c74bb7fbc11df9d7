// Stand-in for the backup server's SCRAM login: the server side of the SCRAM exchange comes from the product's own
// GalrozaOne.Scram (HttpServerScramAuthenticator); this file gives it the accounts' keys and keeps its sessions.
using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Security.Cryptography;
using GalrozaOne.Scram.Authentication;
using GalrozaOne.Scram.Http;

namespace GalrozaOne.Stubs.BackupServer;

/// <summary>
/// The SCRAM keys of the accounts, by realm.
/// </summary>
public sealed class AccountScramInformations : IRealmScramAuthenticationInformations
{
    private readonly AccountStore _accounts;

    public AccountScramInformations(AccountStore accounts) => _accounts = accounts;

    public IScramAuthenticationInformations GetAuthenticationInformations(string realm) => new RealmInformations(_accounts, realm);

    public IReadOnlyCollection<string> GetRealms(string user) => _accounts.GetRealms(user);

    private sealed class RealmInformations(AccountStore accounts, string realm) : IScramAuthenticationInformations
    {
        public ImmutableDictionary<string, IScramAuthenticationInformation> GetAuthenticationInformation(string user)
            => accounts.GetScramInformation(user, realm);
    }
}

/// <summary>
/// SCRAM sessions, in memory (a restarted server asks clients to log in again).
/// </summary>
public sealed class ScramSessions : IHttpScramSessionProvider
{
    private readonly ConcurrentDictionary<string, HttpScramServerSession> _sessions = new();

    public string NewID(string? user) => System.Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();

    public HttpScramServerSession? TryGet(string id) => _sessions.TryGetValue(id, out var session) ? session : null;

    public void Set(string id, HttpScramServerSession session) => _sessions[id] = session;
}
