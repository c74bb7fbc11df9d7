using GalrozaOne.Information.Platform;

namespace GalrozaOne.Information;

/// <summary>
///  Setup (installation) information
/// </summary>
[PlatformImplementation]
public interface ISetupInformationProvider
{
    /// <summary>
    /// Gets the setup (installation) information.
    /// </summary>
    /// <param name="applicationKey">Application key</param>
    /// <returns></returns>
    SetupInformation? GetSetupInformation(string applicationKey);
}
