using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Core.Security.Keyrings;
using GalrozaOne.IO.FS9.Exceptions;
using GalrozaOne.Server;
using GalrozaOne.Server.Client.Unified;

/// <summary>
/// Agent core API: the account's password on the backup server
/// </summary>
internal sealed partial class AgentCoreApi
{
    /// <summary>
    /// Changes the key the account's private keyring is protected with, in the account's keyrings on the backup server
    /// </summary>
    /// <param name="previousAuthenticationKey">The key the keyring is protected with now.</param>
    /// <param name="authenticationKey">The new key.</param>
    private void ChangeServerPassword(AuthenticationKey previousAuthenticationKey, AuthenticationKey authenticationKey)
    {
        using var coreClient = GetAgentConfiguration().CreatePrilanixApi9Client(null);
        using var keyrings = coreClient.WithReplication(PrilanixApi9ClientReplication.Optimistic).TryOpenFileSystem<IKeyringsPrilanixApi9>()
                             ?? throw new FileSystem9ConnectionException("Can’t connect");
        KeyringsPair.SetAuthenticationKey(keyrings, previousAuthenticationKey, authenticationKey);
    }
}
