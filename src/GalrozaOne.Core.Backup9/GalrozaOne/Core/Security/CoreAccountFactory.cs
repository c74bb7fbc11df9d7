using GalrozaOne.Core.Objects.Network;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Core.Security.Keyrings;
using GalrozaOne.Server;
using GalrozaOne.Server.Client.Http;
using GalrozaOne.Server.Client.Unified;

namespace GalrozaOne.Core.Security;

/// <summary>
/// Loads what belongs to accounts from the backup server, as the core account.
/// </summary>
public static class CoreAccountFactory
{
    /// <summary>
    /// Gets the public keyring of an account; null when the account has no keyrings.
    /// </summary>
    public static PublicKeyring? GetPublicKeyring(CoreAccount coreAccount, ServerNodes coreAccountServerNodes, PrilanixClientParameters parameters, AccountName accountName)
    {
        using var client = PrilanixApi9Client.Create(coreAccount, coreAccountServerNodes, parameters);
        using var keyringsFileSystem = client.TryOpenFileSystem<IKeyringsPrilanixApi9>(accountName);
        return keyringsFileSystem == null ? null : KeyringsPair.TryLoadPublicKeyring(keyringsFileSystem);
    }
}
