// Stand-in for the backup server's account creation tokens: JWTs in the product's own form (GalrozaOne.Core's
// JwToken: the account as issuer, signed with RSA) that this server signs with its key (<data>/token-key.pem) and
// accepts for the account they name, while it holds that account; a token signed with another key is refused.
using System.Security.Cryptography;
using GalrozaOne.Core.Http;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Security.Cryptography.Signature;

namespace GalrozaOne.Stubs.BackupServer;

public sealed class CreationTokens
{
    private readonly RSA _key = RSA.Create();
    private readonly AccountStore _accounts;

    public CreationTokens(string keyFile, AccountStore accounts)
    {
        _accounts = accounts;
        if (!File.Exists(keyFile))
        {
            using var created = RSA.Create(2048);
            File.WriteAllText(keyFile, created.ExportRSAPrivateKeyPem());
        }
        _key.ImportFromPem(File.ReadAllText(keyFile));
    }

    /// <summary>
    /// A token that lets its holder create accounts below <paramref name="account"/> (valid for 30 days).
    /// </summary>
    public string Create(string account)
    {
        if (_accounts.TryGet(account) == null)
            throw new ArgumentException($"No account {account} to make a creation token for");
        return JwToken.Create(AccountName.FromLocalFullName(account)!, DateTime.UtcNow.AddDays(30), "account creation",
            new Dictionary<string, ApiRight> { ["Administration.CreateAccount"] = ApiRight.Write }).ToJwt(SignatureAlgorithm.Create(_key));
    }

    /// <summary>
    /// The account a token names, when this server signed it, it has not expired and the account is one it holds.
    /// </summary>
    public string? TryGetAccount(string token)
    {
        try
        {
            var account = JwToken.Create(token).Account?.FullName;
            return JwToken.CheckSignature(token, SignatureAlgorithm.Create(_key)) && _accounts.TryGet(account) is { Enabled: true } ? account : null;
        }
        catch (Exception)
        {
            // not a token, another key's, or expired
            return null;
        }
    }
}
