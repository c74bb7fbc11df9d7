namespace GalrozaOne.IO.FS9;

/// <summary>
/// File system that can keep API keys
/// </summary>
public interface IApiKeysFileSystem
{
    /// <summary>
    /// Sets the API keys.
    /// </summary>
    /// <param name="getApiKey">Delegate that, based on service name, return API key</param>
    void SetApiKeys(Func<string, string?> getApiKey);
}
