/*
 * Fetches named global configuration values through the configuration API of the account's server
 * nodes and caches each value by name.
 */
using GalrozaOne.Cache;
using GalrozaOne.Core.Objects.Network;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Server;
using GalrozaOne.Server.Client.Http;
using GalrozaOne.Server.Client.Unified;
using GalrozaOne.Reflection;

namespace GalrozaOne.Core.Security;

public class ApiKeysProvider
{
    private readonly CoreAccount _coreAccount;
    private readonly ServerNodes _serverNodes;
    private readonly PrilanixClientParameters _prilanixClientParameters;

    public ApiKeysProvider(CoreAccount coreAccount, ServerNodes serverNodes, PrilanixClientParameters prilanixClientParameters)
    {
        _coreAccount = coreAccount;
        _serverNodes = serverNodes;
        _prilanixClientParameters = prilanixClientParameters;
    }

    private static readonly ICache<string, string?> ApiKeys = new MemoryCache<string, string?>();

    private CoreAccount _diamondAccount => _coreAccount;
    private ServerNodes _diamondServerNodes => _serverNodes;
    private PrilanixClientParameters _diamondPrilanixClientParameters => _prilanixClientParameters;

    /// <summary>
    /// The cache is static and keyed only by the name, so the value loaded with the first
    /// instance's account and nodes is returned to every instance.
    /// </summary>
    public string? GetApiKey(string api)
        => ApiKeys.Get(api, GetDiamondApiKeyValue);

    /// <summary>
    /// Gets the diamond API key from the server.
    /// </summary>
    /// <param name="api">The API.</param>
    /// <returns></returns>
    private string? GetDiamondApiKeyValue(string api)
    {
        // A new client is created for each cache miss and disposed when the method returns.
        using var api9 = PrilanixApi9Client.Create(_diamondAccount, _diamondServerNodes, _diamondPrilanixClientParameters);
        {
            // Null means either that the configuration service is not available or that no value
            // exists for that name.
            var value = api9.AsService<IConfigurationPrilanixApi9>()?.GetGlobalValue(api);
            if (value != null)
                return value;
        }
        return null;
    }
}
