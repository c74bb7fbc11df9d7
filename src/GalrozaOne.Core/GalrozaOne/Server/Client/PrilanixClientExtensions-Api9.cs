/*
 * Builds a CoreAccount from an account name and password. Server accounts are first checked by a
 * no-op call that uses the name and password as credentials. If that call fails authentication,
 * they fall back to the keyring path that every other account takes, which reads the private
 * keyring from the account's keyring file system and builds a regular account from it. A short
 * TryOpenFileSystem overload serves callers that don't need the server node list.
 */
using GalrozaOne.Core.Objects.Network;
using GalrozaOne.Core.Objects.Security;
using System.Collections.Immutable;
using System.Security.Authentication;
using GalrozaOne.Core.Security.Keyrings;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Exceptions;
using GalrozaOne.IO.FS9.Security;
using GalrozaOne.IO.FS9.Transactions;
using GalrozaOne.Log;
using GalrozaOne.Reflection;
using GalrozaOne.Security.Credentials.Universal;
using GalrozaOne.Server.Client.Unified;

namespace GalrozaOne.Server.Client;
public static partial class PrilanixClientExtensions
{
    public static CoreAccount? TryLoadCoreAccount(this PrilanixApi9Client prilanixApiClient, AccountName accountName, AuthenticationKey password, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
    {
        // Only AccountType.Server takes the credential check first; every other type goes straight
        // to the keyring path.
        return (accountName.Type == AccountType.Server) ? prilanixApiClient.TryLoadServerCoreAccount(accountName, password, transactionSource, identitySource) : prilanixApiClient.LoadKeyringCoreAccount(accountName, password, transactionSource, identitySource);
    }
    
    private static CoreAccount? TryLoadServerCoreAccount(this PrilanixApi9Client client, AccountName accountName, AuthenticationKey password, TransactionSource? transactionSource, IdentitySource? identitySource)
    {
        CoreAccount? coreAccount = null;
        var fullName = accountName.FullName;
        using (var server9Client = client.WithCredentialsSet(new CoreAuthenticationKey(fullName, password)))
            try
            {
                // The Nop result is ignored, because the call only tests whether the credentials
                // are accepted. Exceptions other than AuthenticationException propagate to the
                // caller.
                server9Client.AsService<IPrilanixApi9>().Nop();
                coreAccount = CoreAccount.CreateServer(fullName, password);
            }
            catch (AuthenticationException)
            {
                coreAccount = client.LoadKeyringCoreAccount(accountName, password, transactionSource, identitySource);
            }

        return coreAccount;
    }

    private static CoreAccount? LoadKeyringCoreAccount(this PrilanixApi9Client client, AccountName accountName, AuthenticationKey password, TransactionSource? transactionSource, IdentitySource? identitySource)
    {
        CoreAccount? coreAccount;
        using (var fileSystem9 = client.TryOpenFileSystem<IKeyringsPrilanixApi9>(accountName))
        {
            // Failing to open the file system throws instead of returning null, so
            // TryLoadCoreAccount can still throw.
            if (fileSystem9 == null)
                throw new FileSystem9ConnectionException("Can’t connect");

            var privateKeyring = KeyringsPair.TryLoadPrivateKeyring(fileSystem9, password, transactionSource, identitySource);
            if (privateKeyring == null)
            {
                Log9.WriteWarning($"Private keyring not found for {accountName}");
                // A missing keyring gives null with a logged warning rather than an exception.
                return null;
            }

            // The regular account carries the keyring's data key, a private-key credential under
            // the qualified name, the password and the keyring's SCRAM information.
            coreAccount = CoreAccount.CreateRegular(accountName, privateKeyring.DataKey, new PrivateKeyCredential(accountName.QualifiedName, privateKeyring.PrivateKey), password, privateKeyring.ScramAuthenticationInformation);
        }

        return coreAccount;
    }

    /// <summary>
    /// Delegates to the overload with an out server-node list and discards that list.
    /// </summary>
    public static IFileSystem9? TryOpenFileSystem(this PrilanixApi9Client prilanixApi9Client, string @namespace, AccountName? accountName = null) => prilanixApi9Client.TryOpenFileSystem(@namespace, out ImmutableArray<ServerNode> _, accountName);
}
